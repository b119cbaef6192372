/*
 * Describes a GREIS command: its command string, a comment, a list flag and a timeout.
 */
using System.Collections.Concurrent;
using System.Threading;
using Communication;
using NetInterfaces;

namespace Gnss.Greis
  {
  public interface IGreisCommand
    {
    string Comment { get; set; }
    bool IsList { get; set; }
    string GetCommand { get; }
    int Timeout  { get; }
    }
  }
