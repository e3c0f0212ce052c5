/*
 * Process-wide static slots holding the main window, its navigation frame, the settings view model
 * and an IsInit flag that BasePage clears before closing.
 */
using Cloud.ViewModes.AppSet;
using System.Windows.Controls;
using Cloud.Foundations;

namespace Cloud.SetApp
{
    public class AppHelper
    {
        public static MainWindow MainWin;
		public static Frame MainFrame;
        public static bool IsInit = true;

        private static SetViewModel _setVm;
        public static SetViewModel SetVm
        {
            get { return _setVm; }
            set { _setVm = value; }
        }
    }
}
