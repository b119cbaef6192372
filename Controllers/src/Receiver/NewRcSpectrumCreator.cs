/*
 * Builds a NewRcSpectrum for the given model; if construction throws, the error is logged and null
 * is returned.
 */
using Gnss;
using Utilities;

namespace Controllers.Receiver
{
    public class NewRcSpectrumCreator : GnssSpectrumFactory
    {
        public override SpectrumBase FactoryMethod(IRcModel model)
        {
            SpectrumBase spectrum = null;
            try
            {
                spectrum = new NewRcSpectrum(model);
                SpectrumBase spec = spectrum;
                // Clearing the local before returning keeps the finally block from disposing the
                // spectrum handed to the caller.
                spectrum = null;
                return spec;
            }
            catch (System.Exception e)
            {
                Logger.TraceError(e);
                return null;
            }
            finally
            {
                spectrum?.Dispose();
            }
        }
    }
}
