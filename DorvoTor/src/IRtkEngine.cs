/*
 * Read-only contract for one engine's status counters. RtkEngine implements it by storing the
 * values, and RtkEngineStatus implements it by forwarding to a stored RtkEngine.
 */
using System;

namespace DorvoTor
{
    public interface IRtkEngine
    {
        byte Valid { get; }
        byte Status { get; }
        byte NgGps { get; }
        byte NGlo { get; }
        byte NGal { get; }
        byte NQzss { get; }
        uint EpochsSinceReset { get; }
        uint NWeight { get; }
        float Progress { get; }
        float Rms { get; }
        byte ResetReason { get; }
        byte NSbas { get; }
        byte NBds { get; }
        byte NIrnss { get; }

    }
}
