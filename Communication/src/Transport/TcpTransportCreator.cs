/*
 * Picks an SSL or a plain TCP transport based on the Ssl flag of the TCP settings. Any exception
 * raised while constructing either one is logged and returned as null.
 */
namespace Communication.Transport
{
    using System;
    using Utilities;

    public class TcpTransportCreator : TransportFactory
    {
        public override TransportBase FactoryMethod(IChannelInfo settings)
        {
            TransportBase transport=null;

            try
            {
                var tcpProperties = settings as TcpProperties;

                // Settings that are not TcpProperties skip the Ssl check and reach the plain
                // TcpTransport constructor as null. Ssl set to true selects TcpSslTransport.
                transport = (tcpProperties != null && tcpProperties.Ssl) ? 
                                        new TcpSslTransport(settings as TcpProperties) : 
                                        new TcpTransport(settings as TcpProperties);

                // Clearing transport after the copy keeps the finally block from disposing the
                // instance that is returned.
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
                if(transport!=null)
                    transport.Dispose();

            }
        }
    }
}
