namespace LogWatcher.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.5.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1200")]
        public int CodePage {
            get {
                return ((int)(this["CodePage"]));
            }
            set {
                this["CodePage"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("coeiroink")]
        public string ProductID {
            get {
                return ((string)(this["ProductID"]));
            }
            set {
                this["ProductID"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SpeakerIndex {
            get {
                return ((int)(this["SpeakerIndex"]));
            }
            set {
                this["SpeakerIndex"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("^([^\\t]+\\t){4}([^\\t]+)[\\t\" a-z0-9\\/]+([^\\t]+)$")]
        public string SearchPattarn {
            get {
                return ((string)(this["SearchPattarn"]));
            }
            set {
                this["SearchPattarn"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("$2 $3")]
        public string ReplacePattarn {
            get {
                return ((string)(this["ReplacePattarn"]));
            }
            set {
                this["ReplacePattarn"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("D:\\OneDrive")]
        public string TargetPath {
            get {
                return ((string)(this["TargetPath"]));
            }
            set {
                this["TargetPath"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Chat*.txt")]
        public string TargetFile {
            get {
                return ((string)(this["TargetFile"]));
            }
            set {
                this["TargetFile"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("^([^\\t]+\\t){2}GROUP\\t([^\\t]+\\t){2}[^\\t]+$")]
        public string FilterPattern {
            get {
                return ((string)(this["FilterPattern"]));
            }
            set {
                this["FilterPattern"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ChangeSpeakerPattern1 {
            get {
                return ((string)(this["ChangeSpeakerPattern1"]));
            }
            set {
                this["ChangeSpeakerPattern1"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ChangeSpeakerIndex1 {
            get {
                return ((int)(this["ChangeSpeakerIndex1"]));
            }
            set {
                this["ChangeSpeakerIndex1"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-speed 1.2 -intonation 1.33")]
        public string ChangeSpekaerParameter1 {
            get {
                return ((string)(this["ChangeSpekaerParameter1"]));
            }
            set {
                this["ChangeSpekaerParameter1"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ChangeSpeakerPattern2 {
            get {
                return ((string)(this["ChangeSpeakerPattern2"]));
            }
            set {
                this["ChangeSpeakerPattern2"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int ChangeSpeakerIndex2 {
            get {
                return ((int)(this["ChangeSpeakerIndex2"]));
            }
            set {
                this["ChangeSpeakerIndex2"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("-speed 0.9 -intonation 0.0")]
        public string ChangeSpekaerParameter2 {
            get {
                return ((string)(this["ChangeSpekaerParameter2"]));
            }
            set {
                this["ChangeSpekaerParameter2"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpeakerParameter {
            get {
                return ((string)(this["SpeakerParameter"]));
            }
            set {
                this["SpeakerParameter"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2000")]
        public int FileFetchCycleMS {
            get {
                return ((int)(this["FileFetchCycleMS"]));
            }
            set {
                this["FileFetchCycleMS"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("sapitalk")]
        public string TtsCommand {
            get {
                return ((string)(this["TtsCommand"]));
            }
            set {
                this["TtsCommand"] = value;
            }
        }
    }
}
