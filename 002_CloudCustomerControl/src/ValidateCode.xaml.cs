/*
 * Code-behind for a verification-code user control: a left click on the grid sets a freshly
 * generated Validate as its DataContext, and ChangeCode raises ChangeCodeArgs for listeners.
 */
using System;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Cloud.CustomerControl
{
    public partial class ValidateCode : UserControl
    {
        public Grid g;
        public ValidateCode()
        {
            InitializeComponent();
            g = this.gd_code;          
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Validate v = new Validate();
            // A new Validate makes a new random code, so bindings in the grid resolve against it.
            this.gd_code.DataContext = v;
        }

        public void ChangeCode()
        {
            // The event is invoked directly, so it needs at least one subscriber before ChangeCode
            // is called.
            ChangeCodeArgs(this, new EventArgs());
        }

        public event EventHandler<EventArgs> ChangeCodeArgs;
    }
}
