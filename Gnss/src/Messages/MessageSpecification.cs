/*
 * Describes a subscribed message by type, identifier, rate and phase, and maps its type onto an
 * NTRIP correction format. The two NTRIP methods work separately. GetNtripCorrectionFormat picks a
 * format from Type, and GetDefaultNtripCorrectionFormatDetails returns a default message list for
 * whatever format it is given.
 */
using System.Globalization;


namespace Gnss.Messages
{
    public class MessageSpecification
    {
        public MessageType Type;
        public string MessageId;
        public double Rate;
        public bool EpochIndependent;
        /// <summary>
        /// DateTime.MinValue marks a message that has not been received yet.
        /// </summary>
        public System.DateTime LastReceived = System.DateTime.MinValue;
        public double Phase;

        /// <summary>
        /// A key of the form "type/id", matching MessageData.UIdString for the same message.
        /// </summary>
        public string UIdString
        {
            get { return Type + "/" + MessageId; }
        }

        /// <summary>
        /// Invariant culture keeps a dot in the rate, so id 1004 at rate 0.5 shows as "1004(0.5)"
        /// on any locale.
        /// </summary>
        public string FormatDetailsString
        {
            get { return string.Format(CultureInfo.InvariantCulture, "{0}({1})", MessageId, Rate); }
        }

        /// <summary>
        /// Only rtcm, rtcm3, telneren and cmr have their own format. Any other type falls back to Raw.
        /// </summary>
        public NtripMessageFormat GetNtripCorrectionFormat()
        {
            switch (Type)
            {
                case MessageType.rtcm:
                    return NtripMessageFormat.RTCM2;
                case MessageType.rtcm3:
                    return NtripMessageFormat.RTCM3;
                case MessageType.telneren:
                    return NtripMessageFormat.Telneren;
                case MessageType.cmr:
                    return NtripMessageFormat.Cmr;
                default:
                    return NtripMessageFormat.Raw;
            }
        }

        /// <summary>
        /// Formats without a default list, such as Telneren, Cmr and Raw, give an empty string.
        /// </summary>
        public string GetDefaultNtripCorrectionFormatDetails(NtripMessageFormat format)
        {
            switch (format)
            {
                // The RTCM 2.0, 2.1 and 2.3 lists carry an "MMS:" prefix, while the other lists
                // are bare. GetNtripCorrectionFormat never yields these three formats or
                // RTCMSapos, so those cases run only when a caller passes them in directly.
                case NtripMessageFormat.RTCM20:
                    return "MMS: 1,3";
                case NtripMessageFormat.RTCM21:
                    return "MMS: 3, 18, 19";
                case NtripMessageFormat.RTCM23:
                    return "MMS: 18, 19, 23, 24";
                case NtripMessageFormat.RTCM2:
                    return "1,3,18,19,20,21,23,24";
                case NtripMessageFormat.RTCM3:
                    return "1004, 1005, 1008, 1109";
                case NtripMessageFormat.RTCMSapos:
                    return "20,21,23,24,59";
                default:
                    return string.Empty;
            }
        }
    }
}
