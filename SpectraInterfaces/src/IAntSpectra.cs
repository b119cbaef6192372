/*
 * Declares an internal contract exposing one settable antenna identifier character.
 */
namespace SpectraInterfaces
{
    internal interface IAntSpectra
    {
        char Antenna { get; set; }
    }
}
