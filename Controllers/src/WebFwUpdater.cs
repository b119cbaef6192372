/*
 * Queries a firmware update web service and downloads the firmware file it points to. One static
 * request object is shared by all calls. CheckFwFromInternet and UpdateModemInfoRequest write the
 * modem UUID and mode into it, and the service receives whatever was written last.
 * DownloadFirmware saves a URI to a temporary path with a WebClient, reports progress to an
 * optional state object, watches for cancellation or a one-minute stall, and maps the outcome to
 * an OperationResult.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;
using System.Threading.Tasks;
using NetInterfaces;
using Utilities;
using LocalResources.Properties;

namespace Controllers
{
  public static class WebFwUpdater
  {
    /// <summary>
    /// Only the first request part is used, and its version fields are sent as zeros.
    /// </summary>
    private static readonly FwService.UpdateInfoRequest _request = new FwService.UpdateInfoRequest
    {
      UpdateInfoRequestBODY = new FwService.UpdateInfoRequestBODY
      {
        UpdateInfoRequestPart = new[]
        {
          new FwService.UpdateInfoRequestPart()
          {
            Version = new FwService.Version()
            {
              Major = 0,
              Minor = 0,
              Maintanence = 0,
              Build = 0,
            }
          }
        },
        Credential = new FwService.Credential()
        {
          machineid = "MACHINE_ID_PLACEHOLDER",
          mode = FwService.mode.release,
        },
      }
    };


    /// <summary>
    /// Sets the UUID only; the mode stays at whatever the last CheckFwFromInternet call set, or
    /// release.
    /// </summary>
    public static void UpdateModemInfoRequest(string uuid)
    {
      _request.UpdateInfoRequestBODY.UpdateInfoRequestPart[0].UUID = uuid;
    }

    /// <summary>
    /// Проверяет наличие обновлений для модема. Существует два режима проверки - debug и release
    /// </summary>
    /// <param name="uuid">Идентификационный номер модема, выдается производителем.</param>
    /// <param name="mode">Необходимый режим проверки обновления.</param>
    public static FwUpdateInfo CheckFwFromInternet(string uuid, FwService.mode mode = FwService.mode.release)
    {
      // Writes the mode and the UUID into the shared request before the synchronous service call.
      // From the response, only the first element of each array is read.
      _request.UpdateInfoRequestBODY.Credential.mode = mode;
      _request.UpdateInfoRequestBODY.UpdateInfoRequestPart[0].UUID = uuid;
      var client = new FwService.UpdateService();
      var result = client.GetUpdateInfo(_request);

      // A missing Application, a missing ApplicationPart or a null first file raises
      // DravirixNetException with the no-update text.
      bool isAvaliable = true;
      if (result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application == null)
        isAvaliable = false;
      if (isAvaliable && result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart == null)
        isAvaliable = false;
      if (!isAvaliable) throw new DravirixNetException(Resources.NoUpdateString);
      if (result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart[0].ApplicationPartFile[0] == null) throw new DravirixNetException(Resources.NoUpdateString);

      // The version numbers are cast to int for System.Version, whose constructor throws if any of
      // them is negative.
      var version = result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart[0].Version;

      return new FwUpdateInfo()
      {
        Version = new Version((int)version.Major, (int)version.Minor, (int)version.Maintanence, (int)version.Build),
        DownloadUri = result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart[0].ApplicationPartFile[0].DownloadUrl,
        PublicFilePath = result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart[0].ApplicationPartFile[0].PublicFilePath,
        ShortComment = result.UpdateInfoResponseBODY.UpdateInfoResponsePart[0].Application.ApplicationPart[0].ShortComment
      };
    }

    /// <summary>
    /// Ends with Success, UserCancel or ConnectionError. Any other failure is rethrown as
    /// DravirixNetException with the same message.
    /// </summary>
    public static async Task<OperationResult> DownloadFirmware(string uri, string tempPath, IProgressState state = null)
    {
      // Stays UnknownError unless the completion handler sets a result.
      OperationResult operationResult = OperationResult.UnknownError;
      // Updated by each progress event and read by the timer to detect a stall.
      DateTime lastProgress = DateTime.Now;

      using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
      {
        using (Timer timer = new Timer())
        {
          // Runs every 5 seconds. It stops itself first and restarts only if it found neither a
          // cancel request nor a stall, so no checks follow a cancellation. The cancel flag is
          // reset after CancelAsync so that it does not carry over to a later download.
          timer.Elapsed += (sender, args) =>
        {
          timer.Stop();
          if (state != null && state.IsDownloadingCanceled)
          {
            client.CancelAsync();
            state.IsDownloadingCanceled = false;
            return;
          }
          // A stall is caught within 60 to 65 seconds of the last progress event. Example: if
          // progress last arrived at t, the first tick after t+60 s sets the timeout message and
          // cancels.
          if (DateTime.Now - lastProgress > TimeSpan.FromMinutes(1))
          {
            if (state != null) state.ActionError = Resources.TimeoutString;
            client.CancelAsync();
            return;
          }
          timer.Start();

        };
          timer.Interval = 5000;
          timer.Enabled = true;

          // Forwards progress to the state and also checks for cancellation here, so a cancel can
          // take effect at a progress event before the next timer tick.
          client.DownloadProgressChanged += (s, e) =>
          {
            if (state != null)
            {
              state.UpdateProgress(e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage);
              if (state.IsDownloadingCanceled)
              {
                WebClient cl = s as WebClient;
                if (cl != null)
                {
                  cl.CancelAsync();
                  state.IsDownloadingCanceled = false;
                }
              }
            }
            lastProgress = DateTime.Now;
          };

          // A cancelled or failed download deletes the partial temp file. A connection error
          // copies its message into state.ActionError.
          client.DownloadFileCompleted += (sender, args) =>
        {
          if (args.Cancelled)
          {
            operationResult = OperationResult.UserCancel;

            if (File.Exists(tempPath)) File.Delete(tempPath);
          }
          else if (args.Error != null)
          {
            if (File.Exists(tempPath)) File.Delete(tempPath);

            operationResult = OperationResult.ConnectionError;
            if (state != null) state.ActionError = args.Error.Message;
          }
          else operationResult = OperationResult.Success;
        };
          try
          {
            // A WebException with status RequestCanceled returns UserCancel. Any other exception
            // is rethrown as DravirixNetException with only its message, after the timer and the
            // client are disposed.
            await client.DownloadFileTaskAsync(new Uri(uri), tempPath);
          }
          catch (WebException we)
          {
            timer.Dispose();
            client.Dispose();
            if (we.Status == WebExceptionStatus.RequestCanceled) return OperationResult.UserCancel;
            throw new DravirixNetException(we.Message);
          }
          catch (Exception ex)
          {
            timer.Dispose();
            client.Dispose();
            throw new DravirixNetException(ex.Message);
          }
        }
      }

      // Reached only when the awaited download completes without throwing.
      return operationResult;
    }
  }
}
