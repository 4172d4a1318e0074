/*
 * Runs Program.Main end to end with command-line arguments and checks its exit code together with
 * the requests the shared test Center records or the processes it launches.
 * TestEnvironment.Click("OK") is arranged before Main because the run shows a dialog that would
 * otherwise block. Dispose wipes the test data folder after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Aladdin.HASP;
using Xunit;

namespace LicenseManager.Tests
{
  public class ProgramTests : IDisposable
  {
    public void Dispose()
    {
      TestEnvironment.Clean();
    }

    [Fact]
    public void NetCheckExitsWithTheRefusalStatus()
    {
      // The /netcheck refusal status is returned as the process exit code.
      Assert.Equal((int)HaspStatus.FeatureNotFound, Program.Main(new[] { "/netcheck", "19" }));
    }

    [Fact]
    public void InstallSendsTheSavedGuidAndExitsWithOneOnARefusal()
    {
      Center center = TestEnvironment.Center;
      center.Requests.Clear();
      center.Answers["/v2/Manager/Licensing"] = Tuple.Create(403, "{\"ErrorCode\":\"403\",\"ErrorSubCode\":3,\"Message\":\"No licence\"}");
      TestEnvironment.Click("OK");

      // Each of the three licensing attempts must carry the GUID saved in InternetInfos.txt, found
      // anywhere under the data folder. A refusal ends with exit code 1.
      Assert.Equal(1, Program.Main(new[] { "/install" }));
      string infos = Directory.GetFiles(TestEnvironment.DataFolder, "InternetInfos.txt", SearchOption.AllDirectories).Single();
      string guid = File.ReadAllLines(infos).Single(line => line.StartsWith("<GUID>")).Substring("<GUID>".Length);
      Assert.Equal(3, center.Requests.Count);
      Assert.All(center.Requests, request => Assert.Contains("GUID=" + guid, request));
    }

    [Fact]
    public void NoArgumentStartPingsTheCenterAndTriesTheInstallThreeTimes()
    {
      Center center = TestEnvironment.Center;
      center.Requests.Clear();
      center.Answers["/Ping"] = Tuple.Create(204, "");
      center.Answers["/v2/Manager/Licensing"] = Tuple.Create(403, "{\"ErrorCode\":\"403\",\"ErrorSubCode\":3,\"Message\":\"No licence\"}");
      TestEnvironment.Click("OK");

      // Without arguments the result is still 0 after three refusals: one ping followed by three
      // licensing POSTs, four requests in all.
      Assert.Equal(0, Program.Main(new string[0]));
      Assert.StartsWith("GET /Ping?Hash=", center.Requests[0]);
      Assert.Equal(4, center.Requests.Count);
      Assert.All(center.Requests.GetRange(1, 3), request => Assert.StartsWith("POST /v2/Manager/Licensing Hash=", request));
    }

    [Fact]
    public void NetworkBuildRestartsTheNetworkToolAndInstallsTheDriverOnItsExitCodes()
    {
      // NetOnly makes Main take the network path, which starts LicenseManagerNetMain.exe, here a
      // copy of the main executable.
      new Settings { NetOnly = true }.Save();
      string tool = Path.Combine(Application.StartupPath, "LicenseManagerNetMain.exe");
      File.Copy(Path.Combine(Application.StartupPath, "LicenseManagerMain.exe"), tool, true);
      string current = Environment.CurrentDirectory;
      // The working directory moves to the data folder so the relative exitcodes.txt and
      // launches.txt land there. With exit codes 1, 2 and 0 the expected log is two tool starts, a
      // driver install with -i, and a third tool start.
      Environment.CurrentDirectory = TestEnvironment.DataFolder;
      File.WriteAllText("exitcodes.txt", "1\n2\n0\n");
      try
      {
        Assert.Equal(0, Program.Main(new string[0]));
        Assert.Equal(new[] { "LicenseManagerNetMain.exe", "LicenseManagerNetMain.exe", "haspdinst.exe -i", "LicenseManagerNetMain.exe" },
                     File.ReadAllLines("launches.txt"));
      }
      finally
      {
        Environment.CurrentDirectory = current;
        File.Delete(tool);
      }
    }
  }
}
