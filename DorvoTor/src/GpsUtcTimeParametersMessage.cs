/*
 * Carries one decoded binary message whose fields live in a UtcOffs record. The record is created
 * with each message, starts zeroed, and is filled after construction. IsEpoch is overridden to
 * false.
 */
namespace DorvoTor
{
    public class GpsUtcTimeParametersMessage : TelnerenMessageBin
    {
        public UtcOffs UtcOffs { get; set; } = new UtcOffs();


        public GpsUtcTimeParametersMessage(string header, byte cs)
            : base(header, cs) { }

        public override bool IsEpoch { get { return false; } }
    }

    public class UtcOffs
    {
        public double A0 { get; set; }
        public float A1 { get; set; }
        public uint Tot { get; set; }
        public ushort Wnt { get; set; }
        public byte Dtls { get; set; }
        public byte Dn { get; set; }
        public ushort Wnlsf { get; set; }
        public byte Dtlsf { get; set; }
    }
}
