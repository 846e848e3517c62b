namespace TormeRa.Properties {


    // This class handles the events of the settings class.
    internal sealed partial class Settings {

        public Settings() {
            this.SettingsSaving += this.SettingsSavingEventHandler;
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
            // Mono's settings provider writes a setting that still holds its default as an empty
            // value and reads it back as ""; assigning each value marks it as set, so its real
            // text is written (as .NET writes it anyway).
            foreach (global::System.Configuration.SettingsPropertyValue value in this.PropertyValues) {
                value.PropertyValue = value.PropertyValue;
            }
        }
    }
}
