/*
 * Keeps user settings as string key/value pairs in an in-memory dictionary and stores them as an
 * XML file under the user's local application data. Load merges Value elements into the dictionary
 * and Save writes every entry back, while the properties only read or write the dictionary, so
 * changes reach disk only when Save is called. Each getter falls back to a fixed default when its
 * key is missing or the stored text cannot be parsed. Both password values are stored encrypted
 * and Base64-encoded. Static helpers separately read and write a HASP ini file that holds the
 * license server address.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace LicenseManager
{
  public class Settings
  {
    /// <summary>
    /// Full path of Settings.xml, fixed in the constructor; both Load() and Save() use it.
    /// </summary>
    private string path;
    /// <summary>
    /// Backing store for every property, holding raw strings exactly as they are read from or
    /// written to the XML.
    /// </summary>
    private Dictionary<string, string> dictionary;

    public Settings()
    {
      // The path includes a folder named 22, so settings kept under a different number would live
      // in a separate file.
      path = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
        string.Format("\\TALDEVIA Systems\\Rebro LicenseManager\\{0}\\Settings.xml",
        22);
      dictionary = new Dictionary<string, string>();
    }

    /// <summary>
    /// Defaults to true, unlike most flags here, and text that bool.Parse rejects, such as "yes",
    /// also gives true. The setter stores "True" or "False".
    /// </summary>
    public bool AutoRun
    {
      get
      {
        if (!dictionary.ContainsKey("AutoRun"))
        {
          return true;
        }

        bool result = true;
        try
        {
          result = bool.Parse(dictionary["AutoRun"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["AutoRun"] = value.ToString();
      }
    }

    /// <summary>
    /// Missing or non-integer text gives 0: for example "3" gives 3 and "x" gives 0.
    /// </summary>
    public int Page
    {
      get
      {
        if (!dictionary.ContainsKey("Page"))
        {
          return 0;
        }

        int result = 0;
        try
        {
          result = int.Parse(dictionary["Page"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["Page"] = value.ToString();
      }
    }

    /// <summary>
    /// Same pattern as AutoRun, except that the default is false.
    /// </summary>
    public bool NetOnly
    {
      get
      {
        if (!dictionary.ContainsKey("NetOnly"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["NetOnly"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["NetOnly"] = value.ToString();
      }
    }

    public bool CheckedRunFromRebro
    {
      get
      {
        if (!dictionary.ContainsKey("CheckedRunFromRebro"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["CheckedRunFromRebro"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["CheckedRunFromRebro"] = value.ToString();
      }
    }

    public bool RunFromRebro
    {
      get
      {
        if (!dictionary.ContainsKey("RunFromRebro"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["RunFromRebro"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["RunFromRebro"] = value.ToString();
      }
    }

    /// <summary>
    /// Stored and returned as plain text, and a missing key gives an empty string, never null.
    /// </summary>
    public string SerialNumber
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("SerialNumber"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["SerialNumber"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SerialNumber"] = value;
      }
    }

    /// <summary>
    /// The setter encrypts before storing, so it puts only Base64 ciphertext into the dictionary
    /// and file. The getter decrypts, and corrupt text gives an empty string instead of an
    /// exception.
    /// </summary>
    public string Password
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("Password"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = CodeLock(dictionary["Password"], false);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["Password"] = CodeLock(value, true);
      }
    }

    public bool SavePassword
    {
      get
      {
        if (!dictionary.ContainsKey("SavePassword"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["SavePassword"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SavePassword"] = value.ToString();
      }
    }

    public bool Electric
    {
      get
      {
        if (!dictionary.ContainsKey("Electric"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["Electric"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["Electric"] = value.ToString();
      }
    }

    public bool NetElectric
    {
      get
      {
        if (!dictionary.ContainsKey("NetElectric"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["NetElectric"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["NetElectric"] = value.ToString();
      }
    }

    public bool Academic
    {
      get
      {
        if (!dictionary.ContainsKey("Academic"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["Academic"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["Academic"] = value.ToString();
      }
    }

    public bool LoginOption
    {
      get
      {
        if (!dictionary.ContainsKey("LoginOption"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["LoginOption"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginOption"] = value.ToString();
      }
    }

    public string AuthenticatedUserID
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("AuthenticatedUserID"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["AuthenticatedUserID"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["AuthenticatedUserID"] = value;
      }
    }

    public string LoginUserID
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("LoginUserID"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["LoginUserID"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginUserID"] = value;
      }
    }

    /// <summary>
    /// Uses CodeLockLoginPassword, whose separate password and salt keep this value and Password
    /// from being interchangeable.
    /// </summary>
    public string LoginPassword
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("LoginPassword"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = CodeLockLoginPassword(dictionary["LoginPassword"], false);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginPassword"] = CodeLockLoginPassword(value, true);
      }
    }

    public bool LoginSavePassword
    {
      get
      {
        if (!dictionary.ContainsKey("LoginSavePassword"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["LoginSavePassword"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginSavePassword"] = value.ToString();
      }
    }

    public string LoginServer
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("LoginServer"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["LoginServer"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginServer"] = value;
      }
    }

    /// <summary>
    /// Defaults to 443 both when the key is absent and when its text is not an integer.
    /// </summary>
    public int LoginPort
    {
      get
      {
        if (!dictionary.ContainsKey("LoginPort"))
        {
          return 443;
        }

        int result = 443;
        try
        {
          result = int.Parse(dictionary["LoginPort"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginPort"] = value.ToString();
      }
    }

    /// <summary>
    /// When the key is absent, the default depends on LoginServer: true if no server key is stored,
    /// false once one exists, even with an empty value. A value that is present but cannot be
    /// parsed gives true.
    /// </summary>
    public bool LoginUseSsl
    {
      get
      {
        if (!dictionary.ContainsKey("LoginUseSsl"))
        {
          return !dictionary.ContainsKey("LoginServer");
        }

        bool result = true;
        try
        {
          result = bool.Parse(dictionary["LoginUseSsl"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["LoginUseSsl"] = value.ToString();
      }
    }

    public string SubLoginServer
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("SubLoginServer"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["SubLoginServer"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SubLoginServer"] = value;
      }
    }

    public int SubLoginPort
    {
      get
      {
        if (!dictionary.ContainsKey("SubLoginPort"))
        {
          return 443;
        }

        int result = 443;
        try
        {
          result = int.Parse(dictionary["SubLoginPort"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SubLoginPort"] = value.ToString();
      }
    }

    /// <summary>
    /// Unlike LoginUseSsl, this defaults to true whether or not SubLoginServer is set.
    /// </summary>
    public bool SubLoginUseSsl
    {
      get
      {
        if (!dictionary.ContainsKey("SubLoginUseSsl"))
        {
          return true;
        }

        bool result = true;
        try
        {
          result = bool.Parse(dictionary["SubLoginUseSsl"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SubLoginUseSsl"] = value.ToString();
      }
    }

    public bool UsingSubServer
    {
      get
      {
        if (!dictionary.ContainsKey("UsingSubServer"))
        {
          return false;
        }

        bool result = false;
        try
        {
          result = bool.Parse(dictionary["UsingSubServer"]);
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["UsingSubServer"] = value.ToString();
      }
    }

    public string Server
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("Server"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["Server"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["Server"] = value;
      }
    }

    public string SubServer
    {
      get
      {
        string result = null;
        if (!dictionary.ContainsKey("SubServer"))
        {
          return string.Empty;
        }
        result = string.Empty;
        try
        {
          result = dictionary["SubServer"];
        }
        catch (Exception) { }
        return result;
      }
      set
      {
        dictionary["SubServer"] = value;
      }
    }

    /// <summary>
    /// Per-user path of the ini file that LoadHaspSetting reads and SaveHaspSetting overwrites; it
    /// is recomputed on every access.
    /// </summary>
    public static string HaspSettingFileName
    {
      get
      {
        return System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + 
                       "\\SafeNet Sentinel\\Sentinel LDK\\hasp_104980.ini";
      }
    }
    
    /// <summary>
    /// Loads from the path fixed in the constructor.
    /// </summary>
    public void Load()
    {
      Load(path);
    }

    /// <summary>
    /// Stores the InnerText of each direct child element named Value under that element's Key
    /// attribute. Elements without a Key are skipped, later duplicates overwrite earlier ones, and
    /// entries already in the dictionary but absent from the file are kept. A missing or malformed
    /// file is silently ignored.
    /// </summary>
    public void Load(string filename)
    {
      XmlDocument doc = new XmlDocument();
      try
      {
        doc.Load(filename);
        XmlElement root = doc.DocumentElement;
        if (null != root)
        {
          foreach (XmlNode node in root.ChildNodes)
          {
            XmlElement el = node as XmlElement;
            if ((el != null) && (el.Name == "Value"))
            {
              string key = el.GetAttribute("Key");
              if (!string.IsNullOrEmpty(key))
              {
                dictionary[key] = el.InnerText;
              }
            }
          }
        }
      }
      catch (Exception) { }
    }

    /// <summary>
    /// Creates the folder if needed and rewrites the whole file from the dictionary, so keys that
    /// Load read but no property uses are kept. Unlike Load, I/O errors here reach the caller.
    /// </summary>
    public void Save()
    {
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      XmlDocument doc = new XmlDocument();
      XmlElement root = doc.CreateElement("Settings");
      doc.AppendChild(root);
      foreach (KeyValuePair<string, string> pair in dictionary)
      {
        XmlElement el = doc.CreateElement("Value");
        el.SetAttribute("Key", pair.Key);
        el.InnerText = pair.Value;
        root.AppendChild(el);
      }
      doc.Save(path);
    }

    /// <summary>
    /// Picks an executable beside the application by precedence: dkOptimization, then Electric,
    /// then Academic, then the default. It writes the matching number through fid: 0, 0, 27 or 22.
    /// fid must point to writable int storage; for example, with dkOptimization and Electric false
    /// and Academic true, fid receives 27.
    /// </summary>
    public unsafe void GetRebroExePath(bool dkOptimization, ref string exePath, int* fid)
    {
      if (dkOptimization)
      {
        exePath = Application.StartupPath + "\\Rebro-D.exe";
        *fid = 0;
      }
      else if (Electric)
      {
        exePath = Application.StartupPath + "\\Rebro-E.exe";
        *fid = 0;
      }
      else if (Academic)
      {
        exePath = Application.StartupPath + "\\Rebro-A.exe";
        *fid = 27;
      }
      else
      {
        exePath = Application.StartupPath + "\\Rebro.exe";
        *fid = 22;
      }
    }

    public static bool LoadHaspSetting(ref string server)
    {
      server = "";
      try
      {
        if (File.Exists(HaspSettingFileName))
        {
          StreamReader sr = new StreamReader(HaspSettingFileName, Encoding.GetEncoding(932));
          string line = null;
          while (null != (line = sr.ReadLine()))
          {
            if (line.StartsWith("serveraddr="))
            {
              server = line.Substring(11);
              break;
            }
          }
          sr.Close();
        }
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Overwrites the ini file with broadcastsearch=0 and, for a non-empty server, a serveraddr
    /// line that LoadHaspSetting reads back. An empty server writes only the broadcast line. Any
    /// exception, such as a missing folder, returns false.
    /// </summary>
    public static bool SaveHaspSetting(string server)
    {
      try
      {
        StreamWriter sw = new StreamWriter(HaspSettingFileName, false, Encoding.GetEncoding(932));
        sw.WriteLine("broadcastsearch=0");
        if (!string.IsNullOrEmpty(server))
        {
          sw.WriteLine("serveraddr=" + server);
        }
        sw.Close();
      }
      catch (Exception)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Encrypts (enc true) or decrypts a string with a key and IV derived by PBKDF2 from a fixed
    /// password and salt over 1000 iterations. Null or empty input returns an empty string in both
    /// directions, so an empty password is stored as empty text and not as ciphertext.
    /// </summary>
    private string CodeLock(string str, bool enc)
    {
      if (string.IsNullOrEmpty(str))
      {
        return "";
      }

      byte[] salt = Encoding.UTF8.GetBytes("SETTINGS_SALT_PLACEHOLDER");
      Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes("SETTINGS_KEY_PLACEHOLDER", salt);
      deriveBytes.IterationCount = 1000;

      RijndaelManaged rgndl = new RijndaelManaged();
      // With the RijndaelManaged defaults of a 256-bit key and a 128-bit block, this takes 32
      // bytes for the key and the next 16 bytes for the IV from the same stream. Key and IV are
      // therefore the same on every call, and encrypting a given text always gives the same
      // result.
      rgndl.Key = deriveBytes.GetBytes(rgndl.KeySize / 8);
      rgndl.IV = deriveBytes.GetBytes(rgndl.BlockSize / 8);           
      byte[] plain;
      ICryptoTransform transform;
      // Encryption turns UTF-8 text into Base64 ciphertext, and decryption reverses it. Invalid
      // Base64 or padding throws, and the property getters catch that.
      if (enc)
      {
        plain = Encoding.UTF8.GetBytes(str);               
        transform = rgndl.CreateEncryptor();
      }
      else
      {
        plain = Convert.FromBase64String(str);
        transform = rgndl.CreateDecryptor();
      }          
      byte[] value = transform.TransformFinalBlock(plain, 0, plain.Length);
      string result;
      if (!enc)
      {
        result = Encoding.UTF8.GetString(value);
      }
      else
      {
        result = Convert.ToBase64String(value);
      }
      return result;
    }

    /// <summary>
    /// Same scheme as CodeLock but with its own password and salt, so each of the two stored
    /// passwords decrypts correctly only through its own method.
    /// </summary>
    private string CodeLockLoginPassword(string str, bool enc)
    {
      if (string.IsNullOrEmpty(str))
      {
        return "";
      }

      byte[] salt = Encoding.UTF8.GetBytes("LOGIN_SALT_PLACEHOLDER");
      Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes("LOGIN_KEY_PLACEHOLDER", salt);
      deriveBytes.IterationCount = 1000;

      RijndaelManaged rgndl = new RijndaelManaged();
      rgndl.Key = deriveBytes.GetBytes(rgndl.KeySize / 8);
      rgndl.IV = deriveBytes.GetBytes(rgndl.BlockSize / 8);
      byte[] plain;
      ICryptoTransform transform;
      if (enc)
      {
        plain = Encoding.UTF8.GetBytes(str);
        transform = rgndl.CreateEncryptor();
      }
      else
      {
        plain = Convert.FromBase64String(str);
        transform = rgndl.CreateDecryptor();
      }
      byte[] value = transform.TransformFinalBlock(plain, 0, plain.Length);
      string result;
      if (!enc)
      {
        result = Encoding.UTF8.GetString(value);
      }
      else
      {
        result = Convert.ToBase64String(value);
      }
      return result;
    }
  }
}
