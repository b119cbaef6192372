/*
 * Contract for a streamer that holds Em and Dm command sets, links to a session, and can be
 * completed or disposed.
 */
using Gnss.Greis;
using System;
using System.Threading.Tasks;

namespace Gnss
  {
  public interface IMessageStreamer: IDisposable
    {
    IGreisCommand[] Em { get; set; }
    IGreisCommand[] Dm { get; set; }
    Task LinkToSession(IGnssSession session);
    void DisableMes();
    Task Complete();
    bool IsLinked { get; }
    IGnssSession Session { get; }
    }
  }
