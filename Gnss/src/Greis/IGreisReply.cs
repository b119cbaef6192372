/*
 * Collects a reply through TryAddValue or SetContent and exposes its readiness, success flag, text
 * and raw form.
 */
namespace Gnss.Greis
  {
  public interface IGreisReply
    {
    bool IsReady { get; }
    bool Ok { get; }
    string Reply { get; }
    string Comment { get; }
    string Raw { get; }
    bool TryAddValue(IGreisLineReply data);
    void SetContent(string content);
    }
  }
