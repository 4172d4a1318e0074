// Stand-in for the Sentinel LDK .NET API (namespace Aladdin.HASP), the vendor's wrapper of its
// licence runtime and HASP device. Neither exists here, so this holds no licence and can't be
// given one: every Login refuses, Update refuses every V2C, and no file can be read. GetInfo
// answers the fingerprint and the license manager's state from this machine.
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Aladdin.HASP
{
  public enum HaspStatus
  {
    StatusOk = 0,
    FeatureNotFound = 1,
    NotLoggedIn = 2,
    InvalidFormat = 3,
    UpdateRefused = 4,
  }

  public enum HaspFileId
  {
    ReadWrite,
  }

  // No feature can be logged in to, so a feature needs no more than its type here.
  public class HaspFeature
  {
    public static HaspFeature FromFeature(int feature)
    {
      return new HaspFeature();
    }
  }

  public class HaspFile
  {
    public int FilePos { get; set; }

    // Only a logged-in Hasp has readable files, and no Login succeeds here.
    public HaspStatus Read(ref uint value)
    {
      return HaspStatus.NotLoggedIn;
    }
  }

  public class Hasp
  {
    public const string Fingerprint = "<haspformat format=\"host_fingerprint\" />";

    public Hasp(HaspFeature feature)
    {
    }

    public HaspStatus Login(string vendorCode)
    {
      return HaspStatus.FeatureNotFound;
    }

    public HaspStatus Login(string vendorCode, string scope)
    {
      return HaspStatus.FeatureNotFound;
    }

    public HaspStatus Logout()
    {
      return HaspStatus.NotLoggedIn;
    }

    public HaspFile GetFile(HaspFileId fileId)
    {
      return new HaspFile();
    }

    public static HaspStatus Update(string v2c, ref string info)
    {
      return HaspStatus.UpdateRefused;
    }

    public static HaspStatus GetInfo(string scope, string format, string vendorCode, ref string info)
    {
      XmlDocument formatDoc = new XmlDocument();
      try
      {
        new XmlDocument().LoadXml(scope);
        formatDoc.LoadXml(format);
      }
      catch (XmlException)
      {
        return HaspStatus.InvalidFormat;
      }
      if (formatDoc.DocumentElement.GetAttribute("format") == "host_fingerprint")
      {
        info = "<hasp_info><fingerprint>" + MachineHash() + "</fingerprint></hasp_info>";
        return HaspStatus.StatusOk;
      }
      if (formatDoc.SelectSingleNode("/haspformat/license_manager") != null)
      {
        // The license manager is this machine's own, running since the machine booted.
        string uptime = File.ReadAllText("/proc/uptime").Split(' ')[0];
        info = "<hasp_info><license_manager is_embedded_lm=\"0\"><uptime>" +
               (long)double.Parse(uptime, CultureInfo.InvariantCulture) + "</uptime></license_manager></hasp_info>";
        return HaspStatus.StatusOk;
      }
      return HaspStatus.InvalidFormat;
    }

    private static string MachineHash()
    {
      string machineId = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
      byte[] hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\n" + machineId));
      return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
    }
  }
}
