using System.Windows.Forms;

namespace ApplicationDriversInstallerNameSpace {
	/// <summary>
	/// The installer's main window.
	/// </summary>
	public class MainForm : Form {
		public MainForm() {
			Text = "Drivers Installer";
		}
	}
}
