/*
 * Maps a settings object to its creator by runtime type (serial, TCP, USB or CAN) and returns the
 * transport that creator builds. Unknown types, null included, give null. An exception thrown
 * during creation is logged and also gives null.
 */
namespace Communication.Transport
{
    using System;
    using Utilities;

    public abstract class TransportFactory
    {
        public static TransportBase CreateTransport(IChannelInfo settings)
        {
            TransportFactory factory = null;

            // The first matching type test wins, which matters only if one settings type derives
            // from another in this chain.
            if(settings is SerialProperties)
                factory = new SerialTransportCreator();
            else if(settings is TcpProperties)
                factory = new TcpTransportCreator();
            else if(settings is UsbProperties)
                factory = new UsbTransportCreator();
            else if(settings is CanProperties)
                factory = new CanTransportCreator();

            try
            {
                if(factory != null)
                    return factory.FactoryMethod(settings);
            }
            catch(Exception ex)
            {
                Logger.TraceError(ex);
            }

            return null;
        }

        public abstract TransportBase FactoryMethod(IChannelInfo settings);
    }
}
