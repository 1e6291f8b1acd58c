/*
 * Builds German-language, multi-line error texts for failed HTTP calls, one from an
 * HttpResponseMessage and one from a WebException. Both start with the status code and end with
 * the raw server reply. The WebException variant also passes its text to
 * ExceptionErrorHandling.MessageInfo before returning it.
 */
using at2.DotNet;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;

namespace Ralvirix.Services
{
  public static class NetworkErrorOperations
  {
    /// <summary>
    /// Gibt einen detailierten Fehlertext zurück, basierend auf der HttpResponseMessage
    /// </summary>
    public static string ToDetailedErrorMessage(this HttpResponseMessage response)
    {
      // Blocks until the whole body has been read as a string, so the text contains the server's
      // full reply.
      string body = response.Content.ReadAsStringAsync().Result;
      return string.Format("Statuscode: {0}\n\nHeader des Servers:\n{1}\n\nAntwort des Servers:\n{2}",
        response.StatusCode, response.Headers, body);
    }

    /// <summary>
    /// Gibt einen detailierten Fehlertext zurück, basierend auf der WebException
    /// </summary>
    public static string DetailedMessage(System.Net.WebException webEx)
    {
      var errorStatuscode = (webEx.Response as HttpWebResponse)?.StatusCode;
      // If there is no response, or it is not an HttpWebResponse, the text shows
      // HttpStatusCode.Unused instead of a real code.
      var statuscode = errorStatuscode ?? HttpStatusCode.Unused;
      // Stays "keine" when there is no response or reading the body fails.
      string errorMessage = "keine";

      if (webEx.Response != null)
      {
        try
        {
          using (var respStream = webEx.Response.GetResponseStream())
          {
            using (var reader = new StreamReader(respStream, Encoding.UTF8))
            {
              errorMessage = reader.ReadToEnd();
            }
          }
        }
        catch (Exception e)
        {
          // A read failure is reported here but does not stop the detail text from being built.
          ExceptionErrorHandling.DealMessageError(e);
        }
      }


      string detailText = string.Format("Statuscode: {0}\n\nStatus: {1}\n\nFehlernachricht: \"{2}\"\n\nAntwort des Servers:\n{3}",
        statuscode, webEx.Status, webEx.Message, errorMessage);
      ExceptionErrorHandling.MessageInfo(detailText);

      return detailText;
    }
  }
}
