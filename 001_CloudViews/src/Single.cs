/*
 * Runs the WPF App inside the Visual Basic single-instance model, so a later launch only calls
 * activate on the first process's App.
 */
using Microsoft.VisualBasic.ApplicationServices;
namespace Cloud.Views
{
     public class Single:WindowsFormsApplicationBase
     {
         App app;
         public Single()
         {
             this.IsSingleInstance = true;
         }
         protected override bool OnStartup(StartupEventArgs eventArgs)
         {
             app= new App();
             app.InitializeComponent();
             app.Run();
             // Run blocks until the app exits; returning false stops the base startup from going
             // further.
             return false;
         }

         protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
         {
             base.OnStartupNextInstance(eventArgs);
             app.activate();
         }
     }
}
