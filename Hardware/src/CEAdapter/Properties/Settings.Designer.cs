using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;
using System.Xml.Serialization;

namespace CEAdapter.Properties {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
		private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
		}
		private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
		}
	}
}
