namespace Cloud.FileTransmit.EmuleDownLoad {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "10.0.0.0")]
    internal sealed partial class EmuleSet : global::System.Configuration.ApplicationSettingsBase {
        
        private static EmuleSet defaultInstance = ((EmuleSet)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new EmuleSet())));
        
        public static EmuleSet Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2048")]
        public uint DownloadBuffer {
            get {
                return ((uint)(this["DownloadBuffer"]));
            }
            set {
                this["DownloadBuffer"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint DownloadMaxRate {
            get {
                return ((uint)(this["DownloadMaxRate"]));
            }
            set {
                this["DownloadMaxRate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int DownMaxJobs {
            get {
                return ((int)(this["DownMaxJobs"]));
            }
            set {
                this["DownMaxJobs"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool DownAutoStart {
            get {
                return ((bool)(this["DownAutoStart"]));
            }
            set {
                this["DownAutoStart"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsDeletePartFile {
            get {
                return ((bool)(this["IsDeletePartFile"]));
            }
            set {
                this["IsDeletePartFile"] = value;
            }
        }
    }
}
