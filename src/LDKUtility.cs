/*
 * Wraps HASP API calls that check the local license manager, log into features and install a
 * license. InstallLicense drives the install path: GetFingerprint reads a C2V fingerprint from the
 * local license manager, GetV2C exchanges it through LDKService for a V2C, and UpdateLicense
 * applies that V2C. Each step shows its own error through ShowErrorMessageBox and returns null or
 * a non-zero status, so the caller only has to stop. Every query and login passes the same
 * vendorCode constant.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using Aladdin.HASP;

namespace LicenseManager
{
  internal class LDKUtility
  {
    /// <summary>
    /// Passed to every GetInfo, Login and login-style query here, so all of them depend on this one
    /// value.
    /// </summary>
    private const string vendorCode = "YOUR_VENDOR_CODE";
    
    /// <summary>
    /// Owner window for error message boxes; callers assign it before an error can be shown, and
    /// while it is null the box is shown without an owner.
    /// </summary>
    public static Form MainForm;

    /// <summary>
    /// Asks the license manager on localhost for its info and returns true only when an entry with
    /// is_embedded_lm equal to 0 reports an uptime above zero. A failed query, a missing node or a
    /// non-numeric uptime all give false.
    /// </summary>
    public static bool IsServiceRunning()
    {
      string scopeXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                        "<haspscope>" +
                        "    <license_manager hostname=\"localhost\" />" +
                        "</haspscope>";

      string formatXml = "<haspformat>" +
                         "    <license_manager>" +
                         "        <attribute name=\"is_embedded_lm\" />" +
                         "        <element name=\"uptime\" />" +
                         "    </license_manager>" +
                         "</haspformat>";
      string xmlResponse = null;
      if (Hasp.GetInfo(scopeXml, formatXml, vendorCode, ref xmlResponse) != HaspStatus.StatusOk)
      {
        return false;
      }

      XmlDocument doc = new XmlDocument();
      doc.LoadXml(xmlResponse);
      // Only the first matching license_manager node is read, and a manager reporting
      // is_embedded_lm other than 0 is ignored.
      XmlNode resultNode = doc.SelectSingleNode("/hasp_info/license_manager[@is_embedded_lm=\"0\"]/uptime/text()");
      if (resultNode == null)
      {
        return false;
      }
      int uptime;
      if (!int.TryParse(resultNode.Value, out uptime))
      {
        return false;
      }
      // An uptime of 0 counts as not running, so a manager that has just reported 0 gives false.
      return 0 < uptime;
    }

    /// <summary>
    /// Logs into feature 19 with the default scope and logs out at once; whether the login succeeds
    /// is the whole result.
    /// </summary>
    public static bool HasLicense()
    {
      Hasp hasp = new Hasp(HaspFeature.FromFeature(19));
      if (hasp.Login(vendorCode) != HaspStatus.StatusOk)
      {
        return false;
      }
      hasp.Logout();
      return true;
    }

    /// <summary>
    /// Logs into featureID through the scope "~localhost" and returns the HaspStatus cast to int.
    /// overseas is reset to false first, so it is only true when the login and the memory read both
    /// succeed and the flag bit is set.
    /// </summary>
    public static int CheckNetLicense(int featureID, ref bool overseas)
    {
      string scopeXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                        "<haspscope>" +
                        "    <license_manager hostname=\"~localhost\" />" +
                        "</haspscope>";

      overseas = false;
      Hasp hasp = new Hasp(HaspFeature.FromFeature(featureID));
      HaspStatus status = hasp.Login(vendorCode, scopeXml);
      if(status == HaspStatus.StatusOk)
      {
        //CheckOverseas
        HaspFile hf = hasp.GetFile(HaspFileId.ReadWrite);
        // The flag is a uint read from offset 4 of the read-write memory.
        hf.FilePos = 4;
        uint overseasFlag = 0;
        status = hf.Read(ref overseasFlag);
        if (status == HaspStatus.StatusOk)
        {
          // Bit 5 has the value 32: a flag of 0x21 (33) has it set and makes overseas true, while
          // 0x1F (31) leaves it false.
          if (((overseasFlag) & (1 << 5)) != 0)
          {
            overseas = true;
          }
        }
      }
      // Logout runs on every path, including after a failed login.
      hasp.Logout();
      // After a successful login this is the status of the memory read, so a failed read is
      // reported even though the login worked.
      return (int)status;
    }

    /// <summary>
    /// Each step has already shown its own error, so false is returned here without a further
    /// message.
    /// </summary>
    public static bool InstallLicense(bool userMode)
    {
      string fingerprint = GetFingerprint(userMode);
      if (fingerprint == null)
      {
        return false;
      }

      string v2c = GetV2C(userMode, fingerprint);
      if (v2c == null)
      {
        return false;
      }

      if (UpdateLicense(v2c) != 0)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Tries the SL scope for the chosen mode first, then retries with any license manager at
    /// 127.0.0.1. An error is shown and null returned only when both queries fail.
    /// </summary>
    public static string GetFingerprint(bool userMode)
    {
      string scopeXml;
      if (userMode)
      {
        scopeXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                   "<haspscope>" +
                   "    <hasp type=\"HASP-SL-UserMode\">" +
                   "        <license_manager ip=\"127.0.0.1\" />" +
                   "    </hasp>" +
                   "</haspscope>";
      }
      else
      {
        scopeXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                   "<haspscope>" +
                   "    <hasp type=\"HASP-SL-AdminMode\">" +
                   "        <license_manager ip=\"127.0.0.1\" />" +
                   "    </hasp>" +
                   "</haspscope>";
      }

      string c2v = null;
      if (Hasp.GetInfo(scopeXml, Hasp.Fingerprint, vendorCode, ref c2v) != HaspStatus.StatusOk)
      {
        scopeXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" +
                   "<haspscope>" +    
                   "    <license_manager ip=\"127.0.0.1\" />" +
                   "</haspscope>";
        HaspStatus haspStatus = Hasp.GetInfo(scopeXml, Hasp.Fingerprint, vendorCode, ref c2v);
        if (haspStatus != HaspStatus.StatusOk)
        {
          ShowErrorMessageBox("Error occurred.({0}:{1})", "Hasp::GetInfo", haspStatus);
          return null;
        } 
      }
      return c2v;
    }

    /// <summary>
    /// Calls LDKService.Licensing up to three times. An LDKServiceException reports its error
    /// codes, and any other exception is treated as a failure to connect. The message box appears
    /// only when the third attempt fails.
    /// </summary>
    public static string GetV2C(bool userMode, string c2v)
    {
      int retried = 0;
      do
      {
        try
        {
          LicensingResult licenseResult = LDKService.Licensing(userMode, c2v);
          return licenseResult.V2C;
        }
        catch (LDKServiceException ex)
        {
          if (2 <= retried)
          {
            ShowErrorMessageBox(string.Format("Error occurred in liceese server.({0}:{1})", ex.ErrorCode, ex.ErrorSubCode));
            return null;
          }
        }
        catch (Exception)
        {
          if (2 <= retried)
          {
            ShowErrorMessageBox("Could not connect to license server.");
            return null;
          }
        }
      }
      while (retried++ < 2);

      return null;
    }

    /// <summary>
    /// Applies the V2C. A non-OK status is shown to the user and also returned as an int, which
    /// InstallLicense compares with 0.
    /// </summary>
    public static int UpdateLicense(string v2c)
    {
      string updateInfo = null;
      var status = Hasp.Update(v2c, ref updateInfo);
      if (status != HaspStatus.StatusOk)
      {
        ShowErrorMessageBox("Error occurred.({0}:{1})", "Hasp::Update", status);
      }
      return (int)status;
    }

    /// <summary>
    /// Requires both the license manager executable and the vendor library in the shared folder
    /// under the x86 common program files, each with a product version of at least 7.10. For
    /// example, 7.9 fails while 7.10 and 8.0 pass; a missing file returns false before any version
    /// is read.
    /// </summary>
    public static bool IsInstalledDriver()
    {
      string programsDir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
      string HASPDir = programsDir + "\\Aladdin Shared" + "\\HASP";
      string exeFile = HASPDir + "\\hasplms.exe";
      string vlibFile = HASPDir + "\\haspvlib_104980.dll";
      if (!File.Exists(exeFile))
      {
        return false;
      }

      if (!File.Exists(vlibFile))
      {
        return false;
      }

      FileVersionInfo info = FileVersionInfo.GetVersionInfo(exeFile);
      if (info.ProductMajorPart < 7 || (7 == info.ProductMajorPart && info.ProductMinorPart < 10))//7.10未満
      {
        return false;
      }
      info = FileVersionInfo.GetVersionInfo(vlibFile);
      if (info.ProductMajorPart < 7 || (7 == info.ProductMajorPart && info.ProductMinorPart < 10))//7.10未満
      {
        return false;
      }

      return true;
    }    

    /// <summary>
    /// Formats the message and shows it modally over MainForm with a fixed caption and an error
    /// icon; the call blocks until the user dismisses it.
    /// </summary>
    public static void ShowErrorMessageBox(string format, params object[] args)
    {
      string str = string.Format(format, args);
      MessageBox.Show(MainForm, str, "License management",
                      MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
  }
}
