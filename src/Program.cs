/*
 * Starts a Windows Forms launcher that makes sure a license is in place before it runs a main
 * executable. With /install it loads proxy settings, installs a license and returns 0 or 1. With
 * /netcheck it checks a network license for the number in the second argument and returns a
 * remapped status. A settings file given as the first argument is imported, and startup then goes
 * on as normal. Normal startup checks the license service. If the network launcher executable is
 * absent, it installs a license over the internet and runs the main executable once; otherwise it
 * keeps launching the local or network executable and reacts to each exit code.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LicenseManager
{
	internal static class Program
	{
		[STAThread]
		internal static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// The invariant culture keeps number parsing, such as int.Parse on args[1],
			// independent of the user's regional settings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture("en-US");
			// This result decides whether the service check below runs, and it is passed to every
			// InstallLicense call.
			bool driverMissing = !LDKUtility.IsInstalledDriver();
			MainForm mainForm = new MainForm();
			mainForm.Show();
			// LDKUtility.MainForm is set before any license call in the branches below.
			LDKUtility.MainForm = mainForm;
			if (args != null && args.Length >= 1)
			{
				if (args[0] == "/install")
				{
					string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
					string fileName = Path.Combine(folder, "InternetInfos.txt");
					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}
					// Errors while reading proxy settings are ignored here, so installation goes
					// ahead with whatever ClientGUID and Proxy were assigned before the error.
					try
					{
						InternetInfos internetInfos = new InternetInfos(fileName);
						LDKService.ClientGUID = internetInfos.GUID;
						LDKService.Proxy = internetInfos.GetProxy();
					}
					catch (Exception)
					{
					}
					return LDKUtility.InstallLicense(driverMissing) ? 0 : 1;
				}
				if (args[0] == "/netcheck")
				{
					bool overseas = false;
					// args[1] must exist and parse as an integer; otherwise the index or int.Parse
					// throws.
					int status = LDKUtility.CheckNetLicense(int.Parse(args[1]), ref overseas);
					// Return values are remapped: -1 becomes 7, and 0 becomes -1 when overseas was
					// set. Any other value passes through unchanged.
					if (status == -1)
					{
						status = 7;
					}
					else if (status == 0)
					{
						status = overseas ? -1 : status;
					}
					return status;
				}
				// The imported file is applied on top of the saved settings, the page is forced to
				// 1 and the sub server is turned off before saving. Execution then continues into
				// normal startup instead of returning.
				if (Path.GetExtension(args[0]).ToLowerInvariant() == ".rebronetlicensesetting")
				{
					Settings settings = new Settings();
					settings.Load();
					settings.Load(args[0]);
					settings.Page = 1;
					settings.UsingSubServer = false;
					Settings.SaveHaspSetting(settings.Server);
					settings.Save();
				}
			}
			// This check runs only when the driver was found at startup.
			if (!driverMissing && !LDKUtility.IsServiceRunning())
			{
				MessageBox.Show(mainForm, "License management of Rebro could not be started, because the Sentinel LDK License Manager service has not been started.\r\n\r\nPlease start \"Sentinel LDK License Manager\" from [Control Panel]-[Administrative Tools]-[Services]. (Please set it to automatic and restart the PC)\r\nIf \"Sentinel LDK License Manager\" is not listed, there is a possibility that Rebro is not installed properly.", "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return 0;
			}
			// Without the network launcher executable, a missing license must be installed over
			// the internet before the main executable runs a single time.
			if (!File.Exists(Application.StartupPath + "\\LicenseManagerNetMain.exe"))
			{
				if (!LDKUtility.HasLicense())
				{
					string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
					string fileName = Path.Combine(folder, "InternetInfos.txt");
					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}
					InternetInfos internetInfos = new InternetInfos(fileName);
					// If building the proxy failed, the retry loop below runs without pinging
					// first, because LDKService.Proxy may not have been set.
					bool proxyFailed = false;
					try
					{
						LDKService.ClientGUID = internetInfos.GUID;
						LDKService.Proxy = internetInfos.GetProxy();
					}
					catch (Exception)
					{
						proxyFailed = true;
					}
					if (!WindowsUtility.IsInternetConnected())
					{
						MessageBox.Show(mainForm, "Not connected to the Internet.", "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return 0;
					}
					// Each pass asks the user, opens the proxy dialog on the same InternetInfos
					// object and rebuilds the proxy; declining or cancelling exits with 0. The
					// loop ends only when the proxy builds and Ping succeeds.
					while (proxyFailed || !LDKService.Ping())
					{
						if (MessageBox.Show(mainForm, "Could not connect to license server.\r\nChange proxy settings and retry?", "License management", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) != DialogResult.Yes)
						{
							return 0;
						}
						InternetDialog internetDialog = new InternetDialog();
						internetDialog.InternetInfos = internetInfos;
						if (internetDialog.ShowDialog() != DialogResult.OK)
						{
							return 0;
						}
						try
						{
							LDKService.Proxy = internetInfos.GetProxy();
							proxyFailed = false;
						}
						catch (Exception)
						{
							proxyFailed = true;
						}
					}
					// A failed installation returns without starting the main executable.
					if (!LDKUtility.InstallLicense(driverMissing))
					{
						return 0;
					}
				}
				// Process.Start can return null, and the launcher then exits without waiting.
				Process process = Process.Start(Application.StartupPath + "\\LicenseManagerMain.exe");
				if (process != null)
				{
					process.WaitForExit();
				}
			}
			else
			{
				bool hasLicense = LDKUtility.HasLicense();
				// With no local license, an internet install is tried unless the settings are
				// network-only. The license is checked again afterwards instead of relying on the
				// install call's result.
				if (!hasLicense)
				{
					Settings settings = new Settings();
					settings.Load();
					if (!settings.NetOnly)
					{
						string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
						string fileName = Path.Combine(folder, "InternetInfos.txt");
						if (!Directory.Exists(folder))
						{
							Directory.CreateDirectory(folder);
						}
						try
						{
							InternetInfos internetInfos = new InternetInfos(fileName);
							LDKService.ClientGUID = internetInfos.GUID;
							LDKService.Proxy = internetInfos.GetProxy();
						}
						catch (Exception)
						{
						}
						LDKUtility.InstallLicense(driverMissing);
						hasLicense = LDKUtility.HasLicense();
					}
				}
				Process process;
				// Exit code 1 checks the license again and relaunches, choosing the local or
				// network executable by the new result. Exit code 2 runs the driver installer with
				// -i and relaunches only if the installer exits with 0. Any other code, or a
				// launch that returns null, ends the loop.
				for (;;)
				{
					if (hasLicense)
					{
						process = Process.Start(Application.StartupPath + "\\LicenseManagerMain.exe");
					}
					else
					{
						process = Process.Start(Application.StartupPath + "\\LicenseManagerNetMain.exe");
					}
					if (process == null)
					{
						break;
					}
					process.WaitForExit();
					if (process.ExitCode == 1)
					{
						hasLicense = LDKUtility.HasLicense();
					}
					else
					{
						if (process.ExitCode != 2)
						{
							break;
						}
						// If the driver installer fails to start, driverInstaller is null and this
						// path throws.
						Process driverInstaller = Process.Start(Application.StartupPath + "\\Driver\\haspdinst.exe", "-i");
						driverInstaller.WaitForExit();
						if (driverInstaller.ExitCode != 0)
						{
							MessageBox.Show(mainForm, string.Format("An error occurred during driver installation.({0})", driverInstaller.ExitCode), "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							break;
						}
					}
				}
			}
			// Every path that reaches this line returns 0, whatever exit code the child process
			// gave.
			return 0;
		}
	}
}
