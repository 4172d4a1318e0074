/*
 * Tests the static LDKService client against the shared Center test server. Each test registers a
 * status and body for a request path, calls the service, and then checks the returned value, the
 * thrown error or the raw request text the Center recorded. The constructor clears the recorded
 * requests and resets the static GUID and proxy, because xUnit builds a new instance per test
 * while those statics carry over between tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using Xunit;

namespace LicenseManager.Tests
{
  public class LDKServiceTests
  {
    private const string Licensing = "/v2/Manager/Licensing";

    private readonly Center center = TestEnvironment.Center;

    public LDKServiceTests()
    {
      center.Requests.Clear();
      LDKService.ClientGUID = "0123456789abcdef0123456789abcdef";
      LDKService.Proxy = null;
    }

    [Fact]
    public void LicensingRefusalThrowsWithCodeSubCodeAndData()
    {
      // Each Data entry is a percent-escaped "key=value" string. The entry without "=" is expected
      // to be dropped, which leaves two keys.
      center.Answers[Licensing] = Tuple.Create(403,
        "{\"ErrorCode\":\"403\",\"ErrorSubCode\":3,\"Message\":\"No licence\",\"Data\":[\"MachineName=a%20b\",\"GUID=x%3Dy\",\"no-separator\"]}");

      var error = Assert.Throws<LDKServiceException>(() => LDKService.Licensing(true, "c2v"));

      // The code arrives as the text "403" and is expected as the enum value 403.
      Assert.Equal((ErrorCode)403, error.ErrorCode);
      Assert.Equal(3, error.ErrorSubCode);
      Assert.Equal("No licence", error.Message);
      Assert.Equal("a b", error.Data["MachineName"]);
      Assert.Equal("x=y", error.Data["GUID"]);
      Assert.Equal(2, error.Data.Count);
    }

    [Fact]
    public void LicensingReturnsTheDecodedV2CAndSendsAllFields()
    {
      // The JSON carries V2C as base64 of UTF-8 text, and Licensing is expected to hand back the
      // decoded string.
      center.Answers[Licensing] = Tuple.Create(200, "{\"V2C\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes("<v2c>é</v2c>")) + "\"}");

      Assert.Equal("<v2c>é</v2c>", LDKService.Licensing(false, "<c2v>é+/</c2v>").V2C);

      string request = center.Requests.Single();
      Assert.StartsWith("POST " + Licensing + " ", request);
      // A recorded request reads "METHOD path body". The last space-separated piece is the form
      // body, and each pair is split at its first "=" only, so base64 padding stays in the value.
      var form = request.Split(' ').Last().Split('&').Select(pair => pair.Split(new[] { '=' }, 2)).ToArray();
      // The form fields must be sent in exactly this order.
      Assert.Equal(new[] { "Hash", "Size", "MachineName", "UserName", "GUID", "UserMode", "C2V" }, form.Select(pair => pair[0]));
      Assert.Equal(32, form[0][1].Length);
      Assert.Equal(Uri.EscapeDataString(Environment.MachineName), form[2][1]);
      Assert.Equal("0123456789abcdef0123456789abcdef", form[4][1]);
      // UserMode is the first argument of Licensing, sent as bool text.
      Assert.Equal("False", form[5][1]);
      // C2V goes out as base64 of UTF-8, so the non-ASCII character and the "+" and "/" survive
      // the round trip.
      Assert.Equal("<c2v>é+/</c2v>", Encoding.UTF8.GetString(Convert.FromBase64String(form[6][1])));
    }

    [Fact]
    public void LicensingReadsEveryErrorStatusButNeedsAJsonBody()
    {
      center.Answers[Licensing] = Tuple.Create(407, "{\"ErrorCode\":\"407\",\"ErrorSubCode\":1}");
      Assert.Equal((ErrorCode)407, Assert.Throws<LDKServiceException>(() => LDKService.Licensing(true, "c2v")).ErrorCode);

      center.Answers[Licensing] = Tuple.Create(500, "<html>Internal error</html>");
      // A body that is not JSON surfaces as a SerializationException, not as an
      // LDKServiceException.
      Assert.IsAssignableFrom<SerializationException>(Record.Exception(() => LDKService.Licensing(true, "c2v")));
    }

    [Fact]
    public void PingIsTrueOnlyWhenTheCenterAnswersNoContent()
    {
      // Only status 204 counts as reachable. The ping is a GET whose query starts with Hash and
      // ends with the GUID.
      center.Answers["/Ping"] = Tuple.Create(204, "");
      Assert.True(LDKService.Ping());
      Assert.StartsWith("GET /Ping?Hash=", center.Requests.Single());
      Assert.EndsWith("&GUID=0123456789abcdef0123456789abcdef", center.Requests.Single());

      center.Answers["/Ping"] = Tuple.Create(200, "{}");
      Assert.False(LDKService.Ping());
      center.Answers["/Ping"] = Tuple.Create(407, "");
      Assert.False(LDKService.Ping());

      // A stopped server must give false rather than an exception. The finally block restarts the
      // Center because other tests share it.
      center.Stop();
      try
      {
        Assert.False(LDKService.Ping());
      }
      finally
      {
        center.Start();
      }
    }

    [Fact]
    public void AnErrorCodeThatNamesNoMemberIsUnknown()
    {
      // A code text that names no enum member maps to Unknown, both on the result and on the
      // exception built from it.
      var result = new ErrorResult { ErrorCodeText = "NoSuchCode", ErrorSubCode = 2 };

      Assert.Equal(ErrorCode.Unknown, result.ErrorCode);
      Assert.Equal(ErrorCode.Unknown, new LDKServiceException(result).ErrorCode);
    }
  }
}
