/*
 * Three values, Ok, Next and Error, numbered 0 to 2 by declaration order, the same set as
 * FwUploadSymbol.
 */
namespace Controllers.Modem
{
    public enum PairingSymbol
    {
        Ok,
        Next,
        Error
    }
}
