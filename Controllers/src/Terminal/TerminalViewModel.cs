/*
 * Presents one terminal session to the UI. It forwards typed commands and file contents to the
 * session, records incoming data to a file while logging is on, and keeps terminal options and
 * recent commands in the shared Config. Logging links the session's broadcast block to the raw
 * logger's target block from StartLogging until StopLogging. RemoveViewModel takes this model out
 * of the shared Terminals list, saves settings and disposes it, which also disposes the session
 * and the file logger.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Communication;
using NetInterfaces;
using Utilities;

namespace Controllers.Terminal
{
  public class TerminalViewModel : IDeviceViewModel, INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Created with the view model and disposed with it. The same instance serves every
    /// StartLogging/StopLogging cycle.
    /// </summary>
    private readonly RawLogger _fileLogger = new RawLogger();

    private string _fileName;
    private DateTime _start;
    private bool _isLogging;

    /// <summary>
    /// Link handle returned by Session.LinkToBroadcast; disposing it detaches the logger from
    /// incoming data.
    /// </summary>
    private IDisposable _loggerUnsubscriber;

    private bool _disposed;
    public event PropertyChangedEventHandler PropertyChanged;
    protected void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public TerminalSession Session { get; private set; }
    public ObservableCollection<IDeviceViewModel> Terminals { get; internal set; }
    public ObservableCollection<string> LastCommands { get; set; }

    public bool IsEscapeSeq { get; set; }
    public bool IsEndline { get; set; }
    public string CustomName { get; set; }

    public RawLogger FileLogger { get { return _fileLogger; } }

    /// <summary>
    /// Starts as true, so a new view model reports itself connected until Finish sets it to false.
    /// </summary>
    private bool _connected = true;
    public ConnectionState State { get; } = ConnectionState.Disconnected;

    /// <summary>
    /// Options and the recent command list are copied from Config when the model is built.
    /// Terminals is not set here and must be assigned before RemoveViewModel is called.
    /// </summary>
    public TerminalViewModel(TerminalSession session)
    {
      Session = session;

      IsEscapeSeq = Config.Instance.TerminalIsEscapeSeq;
      IsEndline = Config.Instance.TerminalIsEndline;
      LastCommands = new ObservableCollection<string>(Config.Instance.LastTerminalCommands);
    }

    #region Properties

    /// <summary>
    /// Признак, что произведено подключение к трансиверу
    /// </summary>
    public bool Connected
    {
      get { return _connected;}
      set { _connected = value; RaisePropertyChanged("Connected");}
    }

    /// <summary>
    /// Признак, что осуществляется запись данных в файл
    /// </summary>
    public bool IsLogging
    {
      get { return _isLogging; }
      set { _isLogging = value; RaisePropertyChanged("IsLogging"); }
    }

    /// <summary>
    /// Полное имя файла, в который записываются данные из трансивера, когда включен режим логгирования
    /// </summary>
    public string FileName
    {
      get { return _fileName; }
      set { _fileName = value; RaisePropertyChanged("FileName"); }
    }

    /// <summary>
    /// Время начала записи данных в файл
    /// </summary>
    public DateTime Start
    {
      get { return _start; }
      set { _start = value; RaisePropertyChanged("Start"); }
    }
    #endregion

    #region IDeviceViewModel
    public ConnectionProtocolType Protocol { get { return ConnectionProtocolType.Rcom; } }
    public string ChannelInfo { get { return Session.ChannelInfo; } }

    /// <summary>
    /// Reads the whole file into memory and sends it as one block; the stream length is cast to int
    /// for the read. Read or send failures are logged, not rethrown.
    /// </summary>
    public void LoadBinaryData(string path)
    {
      try
      {
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
          // send bytes 
          byte[] data = reader.ReadBytes((int)reader.BaseStream.Length);
          Session.Send(data);

          reader.Close();
        }
      }
      catch(Exception ex)
      {
        Logger.TraceError(ex);
      }
    }
    
    public void Send(string command)
    {
      Session.Send(command);
    }

    /// <summary>
    /// The model leaves Terminals before the check, so terminal options are written to Config only
    /// when no terminal view model remains. Recent commands are saved every time, without empty
    /// entries and limited to the first 50. Dispose runs in finally, so the session is released
    /// even if saving fails.
    /// </summary>
    public void RemoveViewModel()
    {
      try
      {
        Terminals.Remove(this);

        // если все закрыли - сохраняем параметры
        if (!Terminals.Any(t => t is TerminalViewModel))
        {
          Config.Instance.TerminalIsEscapeSeq = IsEscapeSeq;
          Config.Instance.TerminalIsEndline = IsEndline;
        }
        Config.Instance.LastTerminalCommands = LastCommands.Where(s => !string.IsNullOrEmpty(s)).Take(50).ToList();
      }
      catch(Exception e)
      {
          Logger.TraceError(e);
      }
      finally
      {
          Dispose();
      }
    }

    /// <summary>
    /// Detaches the logger from the broadcast before calling StopLog. If logging never started,
    /// StopLog is still called and the logging state is cleared.
    /// </summary>
    public void StopLogging()
    {
      if (_loggerUnsubscriber != null) _loggerUnsubscriber.Dispose();

      _fileLogger.StopLog();

      IsLogging = false;
      FileName = string.Empty;
    }

    /// <summary>
    /// A null or empty name leaves logging off. StartLog runs before the link is made, so the
    /// logger has been started when the first chunk is offered. Start records the time in UTC.
    /// </summary>
    public void StartLogging(string fileName)
    {
      if (string.IsNullOrEmpty(fileName)) return;

      _fileLogger.StartLog(fileName);
      _loggerUnsubscriber = Session.LinkToBroadcast(_fileLogger.TargetBlock);

      IsLogging = true;
      FileName = fileName;
      Start = DateTime.UtcNow;
    }

    public void Disconnect()
    {
      Session.Close();
    }

    public async Task DisconnectAsync()
    {
      await Session.CloseSessionAsync();
    }

    /// <summary>
    /// Marks the view disconnected and releases the session and the logger. Unlike RemoveViewModel,
    /// it neither leaves Terminals nor saves settings.
    /// </summary>
    public void Finish()
    {
      Connected = false;
      Dispose();
    }

    public string Id { get { return string.Empty; } }
    public bool CanClose { get { return true; } }
    public void Restore()
    {
    }
    #endregion

    public void ClearCommand(string command)
    {
      // Remove deletes only the first matching entry.
      if (LastCommands != null && LastCommands.Contains(command))
        LastCommands.Remove(command);
    }

    public void ClearCommands()
    {
      if (LastCommands != null)
        LastCommands.Clear();
    }

    #region Implement IDisposable
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Disposes the session and the file logger only on the explicit path. A second call does
    /// nothing because _disposed is already set.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          Session.Dispose();
          FileLogger.Dispose();
        }

        _disposed = true;
      }
    }

    #region IDeviceViewModel
    public void TryRestoreConnection(string info) { }

    public void FaultRestoreConnection(string message) {}

    public void WaitRestoreConnection(int delay, string info) { }
    #endregion
    ~TerminalViewModel()
    {
      Dispose(false);
    }
    #endregion
  }
}
