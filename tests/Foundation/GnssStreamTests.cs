using System;
using System.Linq;
using System.Text;
using Communication.Gnss;
using DorvoTor;
using Utilities;
using Xunit;

namespace Tests.Foundation
{
    public class GnssStreamTests
    {
        // ">>" wrapped message: id byte, inner "PO" message (X, Y, Z double, pSigma float, solution,
        // inner cs), then CRC8 of the whole frame as two hex characters.
        private static byte[] WrappedPo(double x, double y, double z, float sigma, byte sol)
        {
            var frame = Encoding.ASCII.GetBytes(">>026").Concat(new byte[] { 1 }).Concat(Encoding.ASCII.GetBytes("PO01E"))
                .Concat(BitConverter.GetBytes(x)).Concat(BitConverter.GetBytes(y)).Concat(BitConverter.GetBytes(z))
                .Concat(BitConverter.GetBytes(sigma)).Concat(new byte[] { sol, 0 }).ToArray();
            var cs = CRC8_SHA1.ComputeChecksum(frame, frame.Length).ToString("X2");
            return frame.Concat(Encoding.ASCII.GetBytes(cs)).ToArray();
        }

        // As Gnss's WrapGnssMessage.GetWrappedMessage unwraps it: id, 5-byte inner header, inner body.
        private static TelnerenMessage Decode(RawGnss raw) =>
            GnssMsgDecoder.DecodeTelnerenMessage(new GnssMessage(Encoding.UTF8.GetString(raw.Body, 1, 5), raw.Body.Skip(6).ToArray()));

        [Fact]
        public void GoodFrameIsCutAndDecodedBadChecksumIsRefused()
        {
            var handler = new GnssChunkHandler();
            var good = WrappedPo(3194419.145, 3194419.145, 4487348.409, 0.25f, 3);
            var bad = WrappedPo(1, 2, 3, 0.5f, 1);
            bad[20] ^= 0x01;

            var raw = Assert.Single(handler.ProcessData(new byte[] { 0x0D, 0x0A }.Concat(good).Concat(bad).ToArray()).Data);
            Assert.Equal(RawGnssType.WrapMes, raw.Type);
            var po = (CartesianPositionMessage)Decode(raw);
            Assert.Equal((3194419.145, 3194419.145, 4487348.409, 0.25f, (byte)3), (po.X, po.Y, po.Z, po.pSigma, po.Sol));

            // A frame split across two reads is joined; a bad frame alone yields nothing.
            Assert.Null(handler.ProcessData(good.Take(12).ToArray()));
            Assert.Single(handler.ProcessData(good.Skip(12).ToArray()).Data);
            Assert.Null(handler.ProcessData(bad));
        }
    }
}
