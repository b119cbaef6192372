/*
 * Declares an empty class with no members, state or behaviour.
 */
using GnssSpectraData;

namespace GnssSpectraControls
{
    class AntBandSpectra
    {
    }
}
