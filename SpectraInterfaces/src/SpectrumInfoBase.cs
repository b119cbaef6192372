/*
 * Implements the spectrum metadata contract with plain auto-properties that raise no change
 * notifications.
 */
using System;

namespace SpectraInterfaces
{
    public class SpectrumInfoBase : ISpectrumInfo
    {
        public string title { get; set; }
        public string notes { get; set; }
        public DateTime date { get; set; }
        public DateTime EndDate { get; set; }
    }
}
