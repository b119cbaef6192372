/*
 * Enumerates GREIS command kinds; out_ carries an underscore because out is a C# keyword.
 */
namespace Gnss.Greis
  {
  public enum GreisCommandType
    {
    print,
    set,
    list,
    em,
    dm,
    out_,
    on,
    init,
    raw,
    dm_port,
    put,
    get,
    fld,
    dtp_terminate,
    remove,
    create,
    dm_concr,
    create_msg,
    remove_msg
    }
  }
