/*
 * Uploads an order's file as multipart form data to an HTTP function. The current user group's
 * TestOrderSystem flag picks the endpoint and key. Progress is reported on the WPF UI dispatcher
 * in three stages: a start report, then a half-second timer that reports the stream's position
 * against its length, then an end report. The end report is sent even when the post fails. Each
 * service instance keeps one HttpClient, which Dispose releases.
 */
using Ralvirix.Models;
using Ralvirix.Models.Data;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using at2.DotNet;

namespace Ralvirix.Services
{
  public interface ISharePointService : IDisposable
  {
    Task UploadOrderFile(string orderId, TargetFile targetFile, IProgress<ProgressUpdateValueBase> progress = null);
  }

  /// <summary>
  /// Pairs the file's metadata with the stream holding its bytes. Meta.FileName becomes the file
  /// name of the uploaded form part.
  /// </summary>
  public struct TargetFile
  {
    public FileMeta Meta;
    public Stream ContentStream;
  }

  public class SharePointService : ISharePointService
  {
    #region Fields

    protected HttpClient _Http;

    #endregion //Fields


    #region Constructor

    public SharePointService()
    {
      // Allows up to 64 parallel connections to one server through this client.
      var handler = new HttpClientHandler() { MaxConnectionsPerServer = 64 };
      _Http = new HttpClient(handler);
      _Http.Timeout = ServiceInfo.TIMEOUT;
    }

    #endregion //Constructor


    public void Dispose()
    {
      _Http.Dispose();
    }


    public async Task UploadOrderFile(string orderId, TargetFile targetFile, IProgress<ProgressUpdateValueBase> progress)
    {
      var mainDispatcher = Application.Current.Dispatcher;
      // Reports are marshalled to the UI thread so IProgress handlers can update WPF elements.
      await mainDispatcher.InvokeAsync(() => { progress?.Report(new ProgressStart()); });

      using (var form = new MultipartFormDataContent())
      {
        form.Headers.Add("x-functions-key",
          Ralvirix.Environment.Data.UserGroup.Current.TestOrderSystem
            ? "<TEST_FUNCTIONS_KEY>"
            : "<PROD_FUNCTIONS_KEY>");

        form.Add(new StringContent(orderId), "OrderId");
        form.Add(new StreamContent(targetFile.ContentStream), "File", targetFile.Meta.FileName);


        // Reads Position while the HTTP stack consumes the stream, so each update shows the bytes
        // sent so far. This requires a stream that supports Length.
        EventHandler progressReporter = (s, e) =>
        { progress?.Report(new ProgressUpdate(targetFile.ContentStream.Position, (int)targetFile.ContentStream.Length)); };

        DispatcherTimer dispatcherTimer = null;
        // The timer is created on the UI dispatcher, so its ticks and reports run there.
        await mainDispatcher.InvokeAsync(() =>
        {
          dispatcherTimer = new DispatcherTimer(TimeSpan.FromSeconds(0.5), DispatcherPriority.Render, progressReporter, mainDispatcher);
          dispatcherTimer.Start();
        });

        try
        {
          string functionname = Ralvirix.Environment.Data.UserGroup.Current.TestOrderSystem
              ? "sherauploadfileapp"
              : "sherauploadfileappprod";

          using (var response = await _Http.PostAsync($"https://{functionname}.functions.example/api/UploadFile", form))
          {
            // Throws HttpRequestException on a non-success status. The finally block still stops
            // the timer and sends ProgressEnd.
            response.EnsureSuccessStatusCode();
          }
        }
        finally
        {
          await mainDispatcher.InvokeAsync(() =>
          {
            dispatcherTimer?.Stop();
            progress?.Report(new ProgressEnd());
          });
        }
      }
    }


  }
}
