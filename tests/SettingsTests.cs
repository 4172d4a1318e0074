/*
 * Tests the Settings store. The tests cover the built-in defaults, overlaying an import XML file
 * of keyed Value elements, saving and reloading Settings.xml, and the separate HASP server
 * setting. Write wraps the given Value elements in a Settings root and writes them to import.xml.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LicenseManager.Tests
{
  public class SettingsTests : IDisposable
  {
    private readonly string file = Path.Combine(TestEnvironment.DataFolder, "import.xml");

    /// <summary>
    /// Created in the first test before SaveHaspSetting, which that test expects to succeed.
    /// </summary>
    private readonly string haspFolder = Path.Combine(TestEnvironment.DataFolder, "SafeNet Sentinel", "Sentinel LDK");

    public void Dispose()
    {
      TestEnvironment.Clean();
    }

    private void Write(string values)
    {
      File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Settings>" + values + "</Settings>");
    }

    [Fact]
    public void ImportKeepsTheFileValuesOnPageOneWithoutSubServer()
    {
      Directory.CreateDirectory(haspFolder);
      // SerialNumber is saved beforehand and is absent from the import file, so its survival shows
      // that Load(file) only overrides the keys the file contains.
      var before = new Settings();
      before.SerialNumber = "S-1";
      before.Save();
      Write("<Value Key=\"Server\">licsrv.test</Value><Value Key=\"NetOnly\">True</Value><Value Key=\"Page\">3</Value>" +
            "<Value Key=\"UsingSubServer\">True</Value><Value Key=\"LoginServer\">login.test</Value>");

      // The calls Program makes for a network licence settings file.
      var settings = new Settings();
      // Load() first reads the saved settings, then Load(file) overlays the import. After that,
      // Page and UsingSubServer are forced to 1 and false whatever the file said.
      settings.Load();
      settings.Load(file);
      settings.Page = 1;
      settings.UsingSubServer = false;
      Assert.True(Settings.SaveHaspSetting(settings.Server));
      settings.Save();

      var saved = new Settings();
      saved.Load();
      Assert.Equal("licsrv.test", saved.Server);
      Assert.True(saved.NetOnly);
      Assert.Equal("login.test", saved.LoginServer);
      Assert.Equal("S-1", saved.SerialNumber);
      Assert.Equal(1, saved.Page);
      Assert.False(saved.UsingSubServer);
      string server = null;
      // Reads back the server name that SaveHaspSetting stored.
      Assert.True(Settings.LoadHaspSetting(ref server));
      Assert.Equal("licsrv.test", server);
    }

    [Fact]
    public void MissingOrUnparsableValuesGiveTheDefaults()
    {
      var settings = new Settings();
      Assert.True(settings.AutoRun);
      Assert.Equal(0, settings.Page);
      Assert.False(settings.NetOnly);
      Assert.Equal(443, settings.LoginPort);
      Assert.Equal("", settings.Server);
      Assert.True(settings.LoginUseSsl);

      // Unparsable AutoRun, Page and LoginPort keep their earlier values, here the defaults, and
      // an empty NetOnly reads as false. After this file, the test expects LoginUseSsl to be
      // false.
      Write("<Value Key=\"AutoRun\">maybe</Value><Value Key=\"Page\">two</Value><Value Key=\"LoginPort\">x</Value>" +
            "<Value Key=\"NetOnly\"></Value><Value Key=\"LoginServer\">login.test</Value>");
      settings.Load(file);
      Assert.True(settings.AutoRun);
      Assert.Equal(0, settings.Page);
      Assert.Equal(443, settings.LoginPort);
      Assert.False(settings.NetOnly);
      Assert.False(settings.LoginUseSsl);

      // After a file holding only an unparsable LoginUseSsl, the test expects true.
      Write("<Value Key=\"LoginUseSsl\">no</Value>");
      settings.Load(file);
      Assert.True(settings.LoginUseSsl);
    }

    [Fact]
    public void PasswordsAreStoredEncrypted()
    {
      var settings = new Settings { Password = "s3cret", LoginPassword = "l0gin" };
      settings.Save();

      // Settings.xml is looked up anywhere under the data folder, and neither password may appear
      // in it as plain text.
      string text = File.ReadAllText(Directory.GetFiles(TestEnvironment.DataFolder, "Settings.xml", SearchOption.AllDirectories).Single());
      Assert.DoesNotContain("s3cret", text);
      Assert.DoesNotContain("l0gin", text);
      var saved = new Settings();
      saved.Load();
      Assert.Equal("s3cret", saved.Password);
      Assert.Equal("l0gin", saved.LoginPassword);
    }

    [Fact]
    public void LoadOfAMissingOrMalformedFileKeepsWhatWasLoaded()
    {
      var settings = new Settings();
      Write("<Value Key=\"Server\">licsrv.test</Value><Value Key=\"Page\">2</Value>");
      settings.Load(file);

      // A missing file and a truncated XML file both leave the values from the earlier load
      // unchanged.
      settings.Load(Path.Combine(TestEnvironment.DataFolder, "missing.xml"));
      File.WriteAllText(file, "<Settings><Value Key=\"Server\">other");
      settings.Load(file);

      Assert.Equal("licsrv.test", settings.Server);
      Assert.Equal(2, settings.Page);
    }
  }
}
