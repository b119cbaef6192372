using System.Threading.Tasks.Dataflow;

namespace Gnss
  {
// ReSharper disable once InconsistentNaming
  internal interface IGnssTaskProducer
    {
    /// <summary>
    /// Dataflow target that accepts tasks ready to run.
    /// </summary>
    ITargetBlock<IGnssTask> ReadyTasks { get; }
    }
  }
