/*
 * Creates a CanTransport from channel settings, logging any construction exception and returning
 * null in its place.
 */
namespace Communication.Transport
{
    using System;
    using Utilities;

    public class CanTransportCreator : TransportFactory
    {
        public override TransportBase FactoryMethod(IChannelInfo settings)
        {
            TransportBase transport=null;

            try
            {
                // Settings of another type become null here, which the constructor accepts because
                // it ignores its argument.
                var serialProperties = settings as CanProperties;

                transport = new CanTransport(serialProperties);
                // Moving the instance into tmp and clearing transport keeps the finally block from
                // disposing the object being returned.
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
