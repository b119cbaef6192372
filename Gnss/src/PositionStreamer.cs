/*
 * Keeps the most recent geodetic and Cartesian position messages decoded from the epoch stream,
 * ignoring every other decoded type.
 */
using DorvoTor;

namespace Gnss
{
    public class PositionStreamer : EpochStreamer
    {
        public GeodeticPositionMessage GeodeticPosition { get; set; }
        public CartesianPositionMessage CartesianPosition { get; set; }

        protected override void ProcessMessage(IGnssMessage message)
        {
            CheckPosition(GnssMsgDecoder.DecodeTelnerenMessage(message));
        }

        private void CheckPosition(TelnerenMessage message)
        {
            var posMessageGeodetic = message as GeodeticPositionMessage;
            // The geodetic check runs first and returns, so a message matching both classes only
            // updates GeodeticPosition.
            if (posMessageGeodetic != null)
            {
                GeodeticPosition = posMessageGeodetic;
                return;
            }
            var posMessageCartesian = message as CartesianPositionMessage;
            if (posMessageCartesian != null)
                CartesianPosition = posMessageCartesian;
        }
    }
}
