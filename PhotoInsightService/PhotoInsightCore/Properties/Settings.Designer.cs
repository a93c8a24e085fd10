namespace PhotoInsightCore.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.1.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("NorraTia.db")]
        public string DatabaseName {
            get {
                return ((string)(this["DatabaseName"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int MaximumCachSizeInMb {
            get {
                return ((int)(this["MaximumCachSizeInMb"]));
            }
            set {
                this["MaximumCachSizeInMb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("102400")]
        public long MinimumImageSize {
            get {
                return ((long)(this["MinimumImageSize"]));
            }
            set {
                this["MinimumImageSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool OnlySaveExceedingImages {
            get {
                return ((bool)(this["OnlySaveExceedingImages"]));
            }
            set {
                this["OnlySaveExceedingImages"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString><string>jpg</string><string>jpeg</string><string>png</string></ArrayOfString>")]
        public global::System.Collections.Specialized.StringCollection FileTypes {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["FileTypes"]));
            }
            set {
                this["FileTypes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection NetworkShares {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["NetworkShares"]));
            }
            set {
                this["NetworkShares"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection ExcludedVolumes {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ExcludedVolumes"]));
            }
            set {
                this["ExcludedVolumes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection ExcludedDirectories {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ExcludedDirectories"]));
            }
            set {
                this["ExcludedDirectories"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection ExcludedPersons {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["ExcludedPersons"]));
            }
            set {
                this["ExcludedPersons"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<ArrayOfString />")]
        public global::System.Collections.Specialized.StringCollection LockedPersons {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LockedPersons"]));
            }
            set {
                this["LockedPersons"] = value;
            }
        }
    }
}
