/*
 * Defines acceptor types and the Pq task priorities.
 */
using Communication;
using Gnss.Calib;
using Gnss.Greis;
using Gnss.RcModels;
using GnssSpectraData;
using DorvoTor;
using LocalResources.Properties;
using NetInterfaces;
using Utilities;
using SpectraInterfaces;
using STimer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace Gnss
  {
  public enum AcceptorType
    {
    ParameterSingle,
    ParameterList,
    File,
    MessageStream,
    Exclusive
    }


  /// <summary>
  /// Explicit values run from MesStream at 0 to None at 4, so comparisons by number stay fixed;
  /// IGnssTask.Priority and SetTaskPriority use this type.
  /// </summary>
  public enum Pq
    {
    MesStream = 0,
    ParamsSingle = 1,
    ParamsList =2,
    Exclusively = 3,
    None= 4
    }

  }
