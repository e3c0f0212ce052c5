/*
 * RunInstaller lets install tools find this class; InitializeComponent registers the automatic
 * LocalSystem service.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace Cloud.UpdateSong
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
