/*
 * After the designer-configured service is installed, this installer uses WMI to turn on desktop
 * interaction for that service.
 */
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Management;

namespace Cloud.ViewsService
{
    [System.ComponentModel.RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            SetServiceDesktopInsteract(serviceInstaller1.ServiceName);
            base.OnAfterInstall(savedState);
        }

        private void SetServiceDesktopInsteract(string serviceName)
        {
            // Builds a Win32_Service object path from the service name and calls its Change method
            // with only DesktopInteract set.
            var obj = new ManagementObject(string.Format("Win32_Service.Name='{0}'", serviceName));
            System.Management.ManagementBaseObject inParams = obj.GetMethodParameters("Change");
            inParams["DesktopInteract"] = true;
            obj.InvokeMethod("Change", inParams, null);
        }
    }
}
