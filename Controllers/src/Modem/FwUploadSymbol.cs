/*
 * Three values, Ok, Next and Error, numbered 0, 1 and 2 by declaration order.
 */
namespace Controllers.Modem
{
    public enum FwUploadSymbol
    {
        Ok,
        Next,
        Error
    }
}
