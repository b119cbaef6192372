/*
 * Creates a UsbTransport from settings expected to be UsbProperties. Any exception during
 * construction is logged and null is returned; for example, settings of another type become null
 * through the "as" cast, the constructor throws on properties.Id, and the factory returns null.
 */
using System;
using Utilities;

namespace Communication.Transport
{
    public class UsbTransportCreator : TransportFactory
    {
        public override TransportBase FactoryMethod(IChannelInfo settings)
        {
            TransportBase result = null;
            try
            {
                result = new UsbTransport(settings as UsbProperties);
                var transport = result;
                // Clearing result before returning keeps the finally block from disposing the
                // transport that is handed out.
                result = null;
                return transport;
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
                return null;
            }
            finally
            {
                result?.Dispose();
            }
        }
    }
}
