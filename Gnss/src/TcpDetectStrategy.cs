/*
 * Detects a receiver over a TCP session by parsing its text output. Chunks split at newline and
 * colon flow from the session through a chunk protocol into an action block that calls
 * ConsumeChunk. That parser answers login and password prompts, records the model, id, main and
 * board strings, and completes a shared task. DetectDevice awaits that task for up to 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Communication;
using Utilities;
namespace Gnss
{
  public class TcpDetectStrategy : DetectStrategy, IChunkConsumer<string>
  {
    private IDisposable _unsubscriber;
    /// <summary>
    /// This task completes once: true on an RE...%...% reply, false on unrecognised line-terminated
    /// text, and cancelled on timeout. Later Try calls have no effect.
    /// </summary>
    private TaskCompletionSource<bool> _taskCompletion = new TaskCompletionSource<bool>();
    private readonly object _locker = new object();
    private readonly int _timeout = 30000;
    /// <summary>
    /// Holds pieces collected across chunks until a chunk ends with an empty piece; it is cleared
    /// after prompts and after a login reply.
    /// </summary>
    private List<string> _resp = new List<string>();

    public TcpDetectStrategy(IGnssSession session)
      : base(session)
    {
      // This must run before TargetBlock is linked below, otherwise TargetBlock would still be
      // null when passed to LinkConsumer.
      InitActionBlock();
      var protocol = new ChunkProtocol<string>(new CharChunkHandler
      {
        SplitSymbols = new char[] { '\n', ':' }
      });
      // Kept so the session link can be removed when detection ends.
      _unsubscriber = session.ComnSession.LinkConsumer(protocol.SourceBlock);

      protocol.LinkConsumer(TargetBlock);
    }
    public ITargetBlock<IChunk<string>> TargetBlock { get; protected set; }

    public void ConsumeChunk(string[] data)
    {
      lock (_locker)
      {
        _resp.AddRange(data);
        // Parsing starts only when the chunk's last piece is empty; otherwise pieces keep
        // accumulating.
        if (data.LastOrDefault() == "")
        {
          string resp = string.Empty;
          // Non-blank pieces are joined one by one and the text is tested after each addition, so
          // a prompt is recognised as soon as it is complete.
          foreach (string item in _resp.Where(d => !string.IsNullOrEmpty(d.Trim())))
          {
            resp += item;
            // This is a whole-text, case-insensitive match, so only a bare login prompt triggers
            // Login.
            if (resp.Equals("login", StringComparison.OrdinalIgnoreCase))
            {
              Session.ComnSession.Login();
              _resp.Clear();
              return;
            }
            if (resp.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0)
            {
              Session.ComnSession.Password();
              _resp.Clear();
              return;
            }
            Match match = Logged.Match(resp);
            if (match.Success && match.Groups.Count > 3)
            {
              // The last space-separated word of the third group becomes the current terminal; the
              // bare "RE002%%" answer to the init's "%%" carries no text and is not a login.
              Session.CurTerm = match.Groups[3].Value.Split(' ').LastOrDefault();
              _taskCompletion.TrySetResult(true);

              _resp.Clear();
              return;
            }
            // The Model and Id patterns are tried only once the text ends with a line break.
            if (!resp.EndsWith("\n") && !resp.EndsWith("\r")) continue;
            // The stricter receiver ready pattern is tried before the looser one. Both take group
            // 2 trimmed, so #ABC receiver ready gives ABC.
            match = Model.Match(resp);
            if (match.Success && match.Groups.Count > 2)
            {
              Session.Model = match.Groups[2].Value.Trim();
              resp = string.Empty;
              continue;
            }
            match = Model1.Match(resp);
            if (match.Success && match.Groups.Count > 2)
            {
              Session.Model = match.Groups[2].Value.Trim();
              resp = string.Empty;
              continue;
            }
            match = Id.Match(resp);
            // Groups 3 and 4 come from an optional part, so without that part Main and Board are
            // set to empty strings.
            if (match.Success && match.Groups.Count > 4)
            {
              Session.Id = match.Groups[2].Value.Trim();
              Session.Main = match.Groups[3].Value.Trim();
              Session.Board = match.Groups[4].Value.Trim();
              resp = string.Empty;
              continue;
            }
            // The text is stored as the error and detection completes false, unless the task has
            // already completed.
            Session.Error = resp;
            _taskCompletion.TrySetResult(false);

          }
        }
      }
    }

    public override async Task<bool> DetectDevice()
    {
      try
      {
        // The 30 s timer starts here. When it fires, the task is cancelled and the await throws
        // TaskCanceledException, which leads to a false result.
        using (new CancellationTokenSource(_timeout).Token.Register(() => _taskCompletion.TrySetCanceled()))
        {
          if (!await _taskCompletion.Task) return false;
        }
        // The init's "%%" is answered by a bare "RE002%%": awaited through the session, so it is
        // not taken as the reply to the first request after detection.
        _unsubscriber?.Dispose();
        await Session.GetReplyAsync(Constants.InitCommand, string.Empty, 1000);
        return true;
      }
      catch (TaskCanceledException ex)
      {
        Logger.TraceError(ex);
      }
      catch (Exception ex)
      {
        Logger.TraceError(ex);
        _taskCompletion.TrySetException(ex);
      }
      finally
      {
        // This runs on every path, including after the dispose on success.
        _unsubscriber?.Dispose();
      }
      return false;
    }

    public void InitActionBlock()
    {
      TargetBlock = new ActionBlock<IChunk<string>>(x =>
      {
        ConsumeChunk(x.Data);
      });
    }

    private static Regex Model = new Regex(@"(#)(.+)(receiver ready)");
    private static Regex Model1 = new Regex(@"(#)(.+)(receiver)");
    private static Regex Id = new Regex(@"(#\s*)/par/rcv={id=([^,\s]+)(?:,ver={main=""(.*)"",board=(\S+)}})*");
    /// <summary>
    /// Example: RE00A%ab cd% matches with group 3 equal to ab cd, so CurTerm becomes cd.
    /// </summary>
    private static Regex Logged = new Regex(@"(RE)([0-9a-fA-F]{3})%(.+)%");
  }
}
