/*
 * Byte helpers: a rotate-and-XOR checksum over the first length bytes of a buffer, an SHA-1 digest
 * of encoded text as uppercase hex without dashes, and a single-bit test for a byte.
 */
using System;
using System.Security.Cryptography;

namespace Utilities
{
    public static class CRC8_SHA1
    {
        public static ushort ComputeChecksum(byte[] bytes, int length)
        {
            byte crc = 0;
            for (var i = 0; i < length; ++i)
            {
                // Rotate left by two, then XOR in the byte; for the buffer {0x01} the loop gives 1
                // and the final rotation returns 4, so the result always fits in a byte.
                crc = (byte)((crc << 2 | crc >> 6) ^ bytes[i]);
            }
            return (byte) (crc << 2 | crc >> 6);
        }

        public static string CalculateSHA1(string text, System.Text.Encoding enc)
        {
            var buffer = enc.GetBytes(text);

            var cryptoTransformSha1 = new SHA1CryptoServiceProvider();

            return BitConverter.ToString(cryptoTransformSha1.ComputeHash(buffer)).Replace("-", "");
        }

        public static bool GetBit(this byte b, int bitNumber)
        {
            return (b & (1 << bitNumber)) != 0;
        }

    }
}
