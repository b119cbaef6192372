/*
 * Declares spectrum metadata: title, notes, a date and an end date.
 */
using System;

namespace SpectraInterfaces
{
    public interface ISpectrumInfo
    {
        string title { get; set; }
        string notes { get; set; }
        DateTime date { get; set; }
        DateTime EndDate { get; set; }

    }
}
