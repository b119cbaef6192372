/*
 * One reply line split into header, value and comment, with its raw text kept.
 */
using System.Linq.Expressions;

namespace Gnss.Greis
  {
  public interface IGreisLineReply
    {
    string Header { get; }
    string Value { get; }
    string Comment { get; }
    string RawLine { get; }
    }
  }
