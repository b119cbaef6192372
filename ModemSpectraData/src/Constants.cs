/*
 * Lists the modem ids that ModemSpectrumParams.Type uses to classify radios as Fh or Uhf.
 */
namespace ModemSpectraData
{
    public static class Constants
    {
        public static readonly string[] FhModem={"41","51","80","81","82","138"};
        public static readonly string UhfFhModem="111";
    }
}
