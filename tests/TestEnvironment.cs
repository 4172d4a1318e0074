using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: AssemblyFixture(typeof(LicenseManager.Tests.TestEnvironment))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LicenseManager.Tests
{
  /// <summary>
  /// Points the launcher at this test run before any test starts: its licence center at a listener
  /// on this machine that answers as each test says, and its local application data at a
  /// temporary folder.
  /// </summary>
  public sealed class TestEnvironment : IDisposable
  {
    public static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lm-tests-" + Guid.NewGuid().ToString("N"));

    public static Center Center;

    public TestEnvironment()
    {
      Directory.CreateDirectory(DataFolder);
      Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
      Center = new Center();
      Environment.SetEnvironmentVariable("LICENSE_CENTER_URL", Center.Url);
    }

    public void Dispose()
    {
      Center.Stop();
      Directory.Delete(DataFolder, true);
    }

    /// <summary>
    /// Removes what a test left in the data folder: settings, files and the folders of the programs.
    /// </summary>
    public static void Clean()
    {
      Directory.Delete(DataFolder, true);
      Directory.CreateDirectory(DataFolder);
    }

    /// <summary>
    /// Clicks the button with this text on the next form that shows one, as a user would.
    /// </summary>
    public static void Click(string buttonText)
    {
      var timer = new System.Windows.Forms.Timer { Interval = 100 };
      timer.Tick += (sender, e) =>
      {
        Button button = Application.OpenForms.Cast<Form>().SelectMany(form => form.Controls.OfType<Button>())
          .FirstOrDefault(control => control.Visible && control.Text.Replace("&", "") == buttonText);
        if (button != null)
        {
          timer.Dispose();
          button.PerformClick();
        }
      };
      timer.Start();
    }
  }

  /// <summary>
  /// A licence center for the tests: it answers each path with the status and body set in
  /// Answers, 404 otherwise, and keeps each request as "METHOD path?query body".
  /// </summary>
  public sealed class Center
  {
    public readonly string Url;

    public readonly Dictionary<string, Tuple<int, string>> Answers = new Dictionary<string, Tuple<int, string>>();

    public readonly List<string> Requests = new List<string>();

    private HttpListener listener;

    public Center()
    {
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
      probe.Stop();
      Start();
    }

    public void Start()
    {
      listener = new HttpListener();
      listener.Prefixes.Add(Url);
      listener.Start();
      HttpListener serving = listener;
      new Thread(() => Serve(serving)) { IsBackground = true }.Start();
    }

    public void Stop()
    {
      listener.Close();
    }

    private void Serve(HttpListener serving)
    {
      try
      {
        for (;;)
        {
          HttpListenerContext context = serving.GetContext();
          string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
          lock (Requests)
          {
            Requests.Add((context.Request.HttpMethod + " " + context.Request.RawUrl + " " + body).TrimEnd());
          }
          Tuple<int, string> answer;
          if (!Answers.TryGetValue(context.Request.Url.AbsolutePath, out answer))
          {
            answer = Tuple.Create(404, "");
          }
          context.Response.StatusCode = answer.Item1;
          byte[] bytes = Encoding.UTF8.GetBytes(answer.Item2);
          context.Response.OutputStream.Write(bytes, 0, bytes.Length);
          context.Response.Close();
        }
      }
      catch (Exception)
      {
        // The listener was stopped.
      }
    }
  }
}
