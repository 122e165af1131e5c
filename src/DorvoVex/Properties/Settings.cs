/*
 * Provides a single process-wide settings object, Settings.Default, created once by a static
 * initializer and wrapped by ApplicationSettingsBase.Synchronized so that access from several
 * threads is serialized.
 */
namespace DorvoVex.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        public Settings() {
            }
            
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        }
}
