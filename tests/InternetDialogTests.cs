/*
 * Tests the proxy settings dialog and the InternetInfos store behind it. Every test uses
 * InternetInfos.txt in the shared test data folder, and Dispose wipes that folder after each test.
 * One test drives the modal dialog from its Shown event and reloads the file to check the saved
 * values. Another opens the dialog modelessly to see which controls the checkbox and proxy kind
 * enable. One checks what GetProxy returns for each kind, and the last checks that a missing or
 * partly unreadable file is rewritten.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace LicenseManager.Tests
{
  public class InternetDialogTests : IDisposable
  {
    private readonly string path = Path.Combine(TestEnvironment.DataFolder, "InternetInfos.txt");

    public void Dispose()
    {
      TestEnvironment.Clean();
    }

    /// <summary>
    /// Looks only in the form's top-level Controls collection, so a control nested in a container
    /// would come back null. The cast throws if the control there has another type.
    /// </summary>
    private static T Find<T>(Form dialog, string name) where T : Control
    {
      return (T)dialog.Controls[name];
    }

    [Fact]
    public void OkSavesEveryFieldAndKeepsAnUnrecognisedLineOnce()
    {
      // Seeds a known 32-hex-digit GUID and one line the store does not recognise. After a save,
      // the test expects the GUID to be kept and the unknown line to appear exactly once.
      File.WriteAllText(path, "<GUID>0123456789abcdef0123456789abcdef\n<Other>x\n");
      var infos = new InternetInfos(path);
      var dialog = new InternetDialog { InternetInfos = infos };
      // ShowDialog blocks until the form closes, so the edits run in the Shown handler on the
      // dialog's own message loop. The OK click is what ends ShowDialog with DialogResult.OK.
      dialog.Shown += (sender, e) =>
      {
        Find<CheckBox>(dialog, "checkBoxProxy").Checked = true;
        // The later assertion on ProxyType shows that radioButtonType1 stands for kind "1".
        Find<RadioButton>(dialog, "radioButtonType1").Checked = true;
        Find<TextBox>(dialog, "textBoxAddress").Text = "proxy.test";
        Find<TextBox>(dialog, "textBoxPort").Text = "3128";
        Find<TextBox>(dialog, "textBoxUser").Text = "alice";
        Find<TextBox>(dialog, "textBoxPswd").Text = "s3cret";
        Find<TextBox>(dialog, "textBoxUrl").Text = "http://proxy.test/proxy.pac";
        Find<Button>(dialog, "buttonOK").PerformClick();
      };

      Assert.Equal(DialogResult.OK, dialog.ShowDialog());

      // A fresh instance reads from disk, which proves the values were written to the file rather
      // than only kept on the object in memory.
      var saved = new InternetInfos(path);
      Assert.True(saved.IsProxy);
      Assert.Equal("1", saved.ProxyType);
      Assert.Equal("proxy.test", saved.ProxyAddress);
      Assert.Equal("3128", saved.ProxyPort);
      Assert.Equal("alice", saved.ProxyUserName);
      Assert.Equal("s3cret", saved.ProxyUserPswd);
      Assert.Equal("http://proxy.test/proxy.pac", saved.ProxyScript);
      Assert.Equal("0123456789abcdef0123456789abcdef", saved.GUID);
      Assert.Equal("<Other>x\n", saved.Line);
      string text = File.ReadAllText(path);
      // The password round-trips through the store but never appears as plain text in the file.
      Assert.DoesNotContain("s3cret", text);
      // Fails if the unknown line was written twice, for example once from Line and once more by
      // the save.
      Assert.Single(text.Split('\n'), line => line == "<Other>x");
    }

    /// <summary>
    /// Each row gives the checkbox state, the proxy kind, and the names of the controls expected to
    /// be enabled, space-joined in the order of the names array. With the box unchecked nothing is
    /// enabled, even for kind "1".
    /// </summary>
    [Theory]
    [InlineData(false, "1", "")]
    [InlineData(true, "0", "radioButtonType0 radioButtonType1 radioButtonType2")]
    [InlineData(true, "1", "radioButtonType0 radioButtonType1 radioButtonType2 textBoxAddress textBoxPort labelMsg textBoxUser textBoxPswd")]
    [InlineData(true, "2", "radioButtonType0 radioButtonType1 radioButtonType2 textBoxUrl")]
    public void TheCheckBoxAndTheProxyKindEnableTheirFields(bool isProxy, string proxyType, string enabled)
    {
      var infos = new InternetInfos(path) { IsProxy = isProxy, ProxyType = proxyType };
      infos.Save();
      using (var dialog = new InternetDialog { InternetInfos = infos })
      {
        // Show rather than ShowDialog returns at once, so the enabled states can be read after the
        // form has loaded.
        dialog.Show();
        string[] names = { "radioButtonType0", "radioButtonType1", "radioButtonType2", "textBoxAddress", "textBoxPort", "labelMsg", "textBoxUser", "textBoxPswd", "textBoxUrl" };
        // For example, the row with kind "2" expects the three radio buttons plus textBoxUrl and
        // nothing else.
        Assert.Equal(enabled, string.Join(" ", names.Where(name => dialog.Controls[name].Enabled)));
        dialog.Close();
      }
    }

    [Fact]
    public void GetProxyFollowsTheCheckBoxAndTheKind()
    {
      // Even with an address set, an unchecked box yields no proxy at all.
      var infos = new InternetInfos(path) { IsProxy = false, ProxyType = "1", ProxyAddress = "proxy.test" };
      Assert.Null(infos.GetProxy());

      infos.IsProxy = true;
      infos.ProxyType = "0";
      Assert.NotNull(infos.GetProxy());

      infos.ProxyType = "1";
      infos.ProxyPort = "3128";
      infos.ProxyUserName = "alice";
      infos.ProxyUserPswd = "s3cret";
      var proxy = (WebProxy)infos.GetProxy();
      Assert.Equal(new Uri("http://proxy.test:3128/"), proxy.Address);
      Assert.Equal("s3cret", proxy.Credentials.GetCredential(proxy.Address, "Basic").Password);
      // With kind "1", an empty address yields null rather than a proxy.
      infos.ProxyAddress = "";
      Assert.Null(infos.GetProxy());

      infos.ProxyType = "2";
      // Kind "2" uses the PAC script served by the test Center. Its answer is registered before
      // GetProxy is called.
      infos.ProxyScript = TestEnvironment.Center.Url + "proxy.pac";
      TestEnvironment.Center.Answers["/proxy.pac"] = Tuple.Create(200, "function FindProxyForURL(url, host) { return host == 'a.test' ? 'PROXY proxy.test:3128; DIRECT' : 'DIRECT'; }");
      IWebProxy script = infos.GetProxy();
      // The script sends a.test through proxy.test:3128 and answers DIRECT for any other host, so
      // b.test is reported as bypassed.
      Assert.Equal(new Uri("http://proxy.test:3128/"), script.GetProxy(new Uri("http://a.test/")));
      Assert.True(script.IsBypassed(new Uri("http://b.test/")));

      // Any kind outside "0" to "2" yields null.
      infos.ProxyType = "3";
      Assert.Null(infos.GetProxy());
    }

    [Fact]
    public void AMissingOrUnreadableFileIsWrittenAgain()
    {
      // Constructing on a missing file creates it and generates a GUID of 32 lowercase hex digits.
      var infos = new InternetInfos(path);

      Assert.Matches("^[0-9a-f]{32}$", infos.GUID);
      Assert.Contains("<GUID>" + infos.GUID, File.ReadAllText(path));
      File.Delete(path);
      // A recreated file gets a different GUID, so the GUID is generated again rather than fixed.
      Assert.NotEqual(infos.GUID, new InternetInfos(path).GUID);

      // The password value is not valid base64. The constructor is expected to rewrite the file,
      // keep the address, drop the bad text and add a GUID.
      File.WriteAllText(path, "<ProxyAddress>proxy.test\n<ProxyUserPswd>not base64\n");
      infos = new InternetInfos(path);
      string text = File.ReadAllText(path);
      Assert.Contains("<ProxyAddress>proxy.test", text);
      Assert.DoesNotContain("not base64", text);
      Assert.Contains("<GUID>" + infos.GUID, text);
    }
  }
}
