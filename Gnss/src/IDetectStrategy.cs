/*
 * Detects a device asynchronously, reporting whether one was found, and restores the port
 * afterwards.
 */
using System.IO.Ports;
using System.Threading.Tasks;
using Communication;
using Gnss.Greis;
using Gnss.RcModels;
using DorvoTor;
using LocalResources.Properties;
using Utilities;

namespace Gnss
  {
  public interface IDetectStrategy
    {
    Task<bool> DetectDevice();
    Task RestorePort();
    }
  }
