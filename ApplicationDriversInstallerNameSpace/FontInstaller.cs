/*
 * Starts a Windows Forms application around a set of temporarily registered fonts. First it
 * deletes the current user's Run entry whose name is this executable's full path. It then
 * registers three font files from the startup folder with GDI and shows MainForm until it closes.
 * Finally it unregisters the same three paths. A static localization object and a synchronized
 * settings singleton are kept in static fields.
 */
#region *** System References ***
using System;
using System.IO;

using System.Security.Policy;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

#endregion *** System References ***

#region *** Anonymous References ***
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using ApplicationDriversInstallerNameSpace;
#endregion *** Anonymous References ***
#pragma warning disable CS3015
internal static class FontInstaller {

	/// <summary>
	/// Binds to the ANSI entry point, so the path is marshalled as an ANSI string; the call returns
	/// the number of fonts added, or zero on failure.
	/// </summary>
	[DllImport("gdi32.dll", EntryPoint = "AddFontResourceA", SetLastError = true)]
	public static extern int AddFontResource([MarshalAs(UnmanagedType.LPStr), In] string lpszFileName);

	[DllImport("gdi32.dll", EntryPoint = "RemoveFontResourceA", SetLastError = true)]
	public static extern int RemoveFontResource([MarshalAs(UnmanagedType.LPStr), In] string lpszFileName);

	/// The main entry point for the application.

	[STAThread]
	private static void Main()
    {
	    #region *** Enable Advanced Graphics and Text Rendering ***
Application.EnableVisualStyles();
Application.SetCompatibleTextRenderingDefault(false);
		#endregion *** Enable Advanced Graphics and Text Rendering ***
		try {
			// The key is opened writable so a value can be deleted; a missing key yields null, and
			// any exception is swallowed so startup continues.
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
			if (key != null) {
				// Passing false means no exception is raised when no value with this name exists.
				key.DeleteValue(Application.ExecutablePath, false);
				key.Close();
			}
		} catch { }


		var ApplicationPath = Application.StartupPath;

		string RegFontFile = Path.Combine(ApplicationPath, CustomControlsNameSpace.ApplicationUtils.FontFileNameRegular);
		string LightFontFile = Path.Combine(ApplicationPath, CustomControlsNameSpace.ApplicationUtils.FontFileNameLight);
		string BoldFontFile = Path.Combine(ApplicationPath, CustomControlsNameSpace.ApplicationUtils.FontFileNameBold);

			// Fonts are registered before Application.Run so MainForm can render with them; return
			// values are not checked.
			AddFontResource(RegFontFile);
			AddFontResource(LightFontFile);
			AddFontResource(BoldFontFile);

		// Blocks until the main form closes, so the fonts stay registered for the form's whole
		// lifetime.
		Application.Run(new MainForm());

			// Unload fonts
			RemoveFontResource(RegFontFile);
			RemoveFontResource(LightFontFile);
			RemoveFontResource(BoldFontFile);
	}

} // end class FontInstaller
internal static class LocalizationProvider {
    public static CustomControlsNameSpace.Localization CurrentLocalization = new CustomControlsNameSpace.Localization();
}
#pragma warning restore CS3015
namespace ApplicationDriversInstallerNameSpace.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        public Settings() {
        }
        /// <summary>
        /// Synchronized wraps the single instance for thread-safe access, and GetInstance returns
        /// that same object on every call.
        /// </summary>
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        public static Settings GetInstance() {
			return defaultInstance;
		}
    }
}
