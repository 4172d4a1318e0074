using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LicenseManager
{
	/// <summary>
	/// Entry point of the launcher. It returns an exit code, and only the /install and /netcheck
	/// paths return anything other than 0.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		internal static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			CultureInfo cultureInfo = CultureInfo.CreateSpecificCulture("en-US");
			// Parsing and formatting use the invariant culture, while UI strings use en-US.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = cultureInfo;
			// This is captured before any licence work. It means the dongle driver is missing, and
			// it is passed on to InstallLicense.
			bool flag = !LDKUtility.IsInstalledDriver();
			MainForm mainForm = new MainForm();
			mainForm.Show();
			// The form is shown and handed to LDKUtility before any argument is handled, so that
			// dialogs raised there have an owner.
			LDKUtility.MainForm = mainForm;
			if (args != null && args.Length >= 1)
			{
				if (args[0] == "/install")
				{
					// The /install path returns 0 when InstallLicense succeeds and 1 when it
					// fails. Errors while reading the proxy or GUID are ignored, so the install
					// still runs with whatever client settings were already set.
					string text = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
					string text2 = Path.Combine(text, "InternetInfos.txt");
					if (!Directory.Exists(text))
					{
						Directory.CreateDirectory(text);
					}
					InternetInfos internetInfos = null;
					try
					{
						internetInfos = new InternetInfos(text2);
						LDKService.ClientGUID = internetInfos.GUID;
						LDKService.Proxy = internetInfos.GetProxy();
					}
					catch (Exception)
					{
					}
					return LDKUtility.InstallLicense(flag) ? 0 : 1;
				}
				// The /netcheck path needs args[1] to be an integer. A missing or non-numeric
				// value throws here.
				if (args[0] == "/netcheck")
				{
					bool flag2 = false;
					int num = LDKUtility.CheckNetLicense(int.Parse(args[1]), ref flag2);
					// Return values are remapped: -1 becomes 7, and 0 becomes -1 when flag2 was
					// set. Any other value passes through unchanged.
					if (num == -1)
					{
						num = 7;
					}
					else if (num == 0)
					{
						num = (flag2 ? (-1) : num);
					}
					return num;
				}
				// Importing a network licence settings file runs in this order: load the current
				// settings, overlay the file's values, force page 1 with no sub-server, write the
				// HASP server, then save. Startup continues afterwards.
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
			// The service check is skipped when the driver is missing, because the service can
			// only be expected once the driver is installed.
			if (!flag && !LDKUtility.IsServiceRunning())
			{
				MessageBox.Show(mainForm, "License management of Rebro could not be started, because the Sentinel LDK License Manager service has not been started.\r\n\r\nPlease start \"Sentinel LDK License Manager\" from [Control Panel]-[Administrative Tools]-[Services]. (Please set it to automatic and restart the PC)\r\nIf \"Sentinel LDK License Manager\" is not listed, there is a possibility that Rebro is not installed properly.", "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return 0;
			}
			// Without the network tool, a local licence is required. If none exists, it is
			// installed online before the standalone tool is started.
			if (!File.Exists(Application.StartupPath + "\\LicenseManagerNetMain.exe"))
			{
				if (!LDKUtility.HasLicense())
				{
					string text3 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
					string text4 = Path.Combine(text3, "InternetInfos.txt");
					if (!Directory.Exists(text3))
					{
						Directory.CreateDirectory(text3);
					}
					InternetInfos internetInfos2 = new InternetInfos(text4);
					bool flag3 = false;
					try
					{
						LDKService.ClientGUID = internetInfos2.GUID;
						LDKService.Proxy = internetInfos2.GetProxy();
					}
					catch (Exception)
					{
						flag3 = true;
					}
					if (!WindowsUtility.IsInternetConnected())
					{
						MessageBox.Show(mainForm, "Not connected to the Internet.", "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						return 0;
					}
					// The loop continues until the proxy is set up cleanly and the server answers
					// a ping. Declining the prompt or cancelling the dialog exits with 0.
					while (!(!flag3 && LDKService.Ping()))
					{
						if (MessageBox.Show(mainForm, "Could not connect to license server.\r\nChange proxy settings and retry?", "License management", MessageBoxButtons.YesNo, MessageBoxIcon.Hand) != DialogResult.Yes)
						{
							return 0;
						}
						InternetDialog internetDialog = new InternetDialog();
						internetDialog.InternetInfos = internetInfos2;
						if (internetDialog.ShowDialog() != DialogResult.OK)
						{
							return 0;
						}
						try
						{
							LDKService.Proxy = internetInfos2.GetProxy();
							flag3 = false;
						}
						catch (Exception)
						{
							flag3 = true;
						}
					}
					if (!LDKUtility.InstallLicense(flag))
					{
						return 0;
					}
				}
				Process process = Process.Start(Application.StartupPath + "\\LicenseManagerMain.exe");
				if (process != null)
				{
					process.WaitForExit();
				}
			}
			else
			{
				// Network build: the standalone tool is used when a local licence exists,
				// otherwise the network tool. An online install is tried first unless the settings
				// say NetOnly.
				bool flag5 = LDKUtility.HasLicense();
				if (!flag5)
				{
					Settings settings2 = new Settings();
					settings2.Load();
					if (!settings2.NetOnly)
					{
						string text5 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TALDEVIA Systems", "Rebro UpdateData");
						string text6 = Path.Combine(text5, "InternetInfos.txt");
						if (!Directory.Exists(text5))
						{
							Directory.CreateDirectory(text5);
						}
						InternetInfos internetInfos3 = null;
						try
						{
							internetInfos3 = new InternetInfos(text6);
							LDKService.ClientGUID = internetInfos3.GUID;
							LDKService.Proxy = internetInfos3.GetProxy();
						}
						catch (Exception)
						{
						}
						LDKUtility.InstallLicense(flag);
						flag5 = LDKUtility.HasLicense();
					}
				}
				Process process2;
				for (;;)
				{
					if (flag5)
					{
						process2 = Process.Start(Application.StartupPath + "\\LicenseManagerMain.exe");
					}
					else
					{
						process2 = Process.Start(Application.StartupPath + "\\LicenseManagerNetMain.exe");
					}
					if (process2 == null)
					{
						break;
					}
					process2.WaitForExit();
					// Child exit codes: 1 re-checks the licence and relaunches, 2 reinstalls the
					// driver and relaunches, and any other code ends the loop.
					if (process2.ExitCode == 1)
					{
						flag5 = LDKUtility.HasLicense();
					}
					else
					{
						if (process2.ExitCode != 2)
						{
							break;
						}
						// If the driver installer fails to start, process3 is null and this path
						// throws.
						Process process3 = Process.Start(Application.StartupPath + "\\Driver\\haspdinst.exe", "-i");
						process3.WaitForExit();
						if (process3.ExitCode != 0)
						{
							MessageBox.Show(mainForm, string.Format("An error occurred during driver installation.({0})", process3.ExitCode), "License management", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							break;
						}
					}
				}
			}
			return 0;
		}
	}
}
