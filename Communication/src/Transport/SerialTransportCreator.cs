/*
 * Wraps serial settings in a SerialTransport, logging any construction exception and returning
 * null in its place.
 */
namespace Communication.Transport
{
    using System;
    using Utilities;

    public class SerialTransportCreator : TransportFactory
    {
        public override TransportBase FactoryMethod(IChannelInfo settings)
        {
            TransportBase transport = null;

            try
            {
                var serialProperties = settings as SerialProperties;

                transport = new SerialTransport(serialProperties);
                // Copying the instance to tmp and clearing transport keeps the finally block from
                // disposing the transport on the success path. Only a transport left assigned when
                // an exception is thrown gets disposed there.
                var tmp = transport;
                transport = null;

                return tmp;
            }
            catch (Exception exception)
            {
                Logger.TraceError(exception);
                return null;
            }
            finally
            {
                if(transport != null)
                    transport.Dispose();
            }
        }
    }
}
