// Stand-in for the online licence center that LDKService calls. It listens on 127.0.0.1 at the
// port given on its command line, logs each request on standard output, and serves the two calls:
// GET {base}Ping answers 204 No Content; POST {base}v2/Manager/Licensing checks the form and,
// standing in for a licence server, always refuses. It never hands out a V2C.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using LicenseManager;

namespace LicenseCenter
{
  internal static class Program
  {
    private static readonly string[] LicensingFields = { "Hash", "Size", "MachineName", "UserName", "GUID", "UserMode", "C2V" };

    private static void Main(string[] args)
    {
      HttpListener listener = new HttpListener();
      listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
      listener.Start();
      Console.WriteLine("Listening on " + string.Join(" ", listener.Prefixes));
      for (;;)
      {
        HttpListenerContext context = listener.GetContext();
        HttpListenerRequest request = context.Request;
        HttpListenerResponse response = context.Response;
        if (request.HttpMethod == "GET" && request.Url.AbsolutePath == "/Ping")
        {
          response.StatusCode = (int)HttpStatusCode.NoContent;
        }
        else if (request.HttpMethod == "POST" && request.Url.AbsolutePath == "/v2/Manager/Licensing")
        {
          string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
          WriteError(response, Licensing(ParseForm(body)));
        }
        else
        {
          response.StatusCode = (int)HttpStatusCode.NotFound;
        }
        Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.RawUrl, response.StatusCode);
        response.Close();
      }
    }

    // Sub codes: 1 a field is missing, 2 C2V isn't Base64, 3 no licence is registered.
    private static ErrorResult Licensing(Dictionary<string, string> form)
    {
      foreach (string field in LicensingFields)
      {
        if (!form.ContainsKey(field))
        {
          return Error(HttpStatusCode.BadRequest, 1, "The field " + field + " is missing.", "Field=" + field);
        }
      }
      try
      {
        Convert.FromBase64String(form["C2V"]);
      }
      catch (FormatException)
      {
        return Error(HttpStatusCode.BadRequest, 2, "C2V is not Base64.", "Field=C2V");
      }
      return Error(HttpStatusCode.Forbidden, 3, "No licence is registered for the machine " + form["MachineName"] + ".",
                   "MachineName=" + Uri.EscapeDataString(form["MachineName"]), "GUID=" + Uri.EscapeDataString(form["GUID"]));
    }

    // The form is split on '&' and each pair on its first '='; the client escapes its values with
    // percent-escapes only, so '+' stays as it is.
    private static Dictionary<string, string> ParseForm(string body)
    {
      Dictionary<string, string> form = new Dictionary<string, string>();
      foreach (string pair in body.Split('&'))
      {
        int index = pair.IndexOf('=');
        if (index > 0)
        {
          form[Uri.UnescapeDataString(pair.Substring(0, index))] = Uri.UnescapeDataString(pair.Substring(index + 1));
        }
      }
      return form;
    }

    private static ErrorResult Error(HttpStatusCode status, int subCode, string message, params string[] data)
    {
      return new ErrorResult { ErrorCodeText = ((int)status).ToString(), ErrorSubCode = subCode, Message = message, Data = data };
    }

    private static void WriteError(HttpListenerResponse response, ErrorResult error)
    {
      response.StatusCode = int.Parse(error.ErrorCodeText);
      response.ContentType = "application/json";
      new DataContractJsonSerializer(typeof(ErrorResult)).WriteObject(response.OutputStream, error);
    }
  }
}
