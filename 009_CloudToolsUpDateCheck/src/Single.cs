/*
 * Keeps the program to one running instance: the first launch builds and runs the WPF App, and
 * each later launch only calls activate on that App.
 */
namespace Cloud.Tools.UpDateCheck
{
    using Microsoft.VisualBasic.ApplicationServices;
    using System;

    public class Single : WindowsFormsApplicationBase
    {
        private App wpfapp;

        public Single()
        {
            base.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            this.wpfapp = new App();
            wpfapp.InitializeComponent();
            wpfapp.Run();
            // Run blocks until the WPF app exits, and returning false afterwards stops the base
            // class from going on with its own startup.
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            this.wpfapp.activate();
        }
    }
}
