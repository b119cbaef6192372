/*
 * Wraps a Guid as a comparable, equatable value type that compares, hashes and equates purely by
 * the wrapped Guid. It converts to and from a 16-byte form in which the first three Guid fields
 * are big-endian, unlike Guid.ToByteArray. ToBytes and FromBytes are inverses, and GetBytes, CRC,
 * Combine and the XOR operator all work on that form.
 */
using System;

namespace Utilities
{
    [Serializable]
    public struct UUID : IComparable<UUID>, IEquatable<UUID>
    {
        /// <summary>
        /// Public and writable, so FromBytes can overwrite a value in place.
        /// </summary>
        public Guid Guid;

        public static readonly UUID Zero = new UUID();

        #region Constructors

        public UUID(string val)
        {
            // Null or empty input yields the default Guid instead of throwing; any other malformed
            // string throws from the Guid constructor.
            if (string.IsNullOrEmpty(val))
            {
                Guid = new Guid();
                return;
            }
            Guid = new Guid(val);
        }

        public UUID(Guid val)
        {
            Guid = val;
        }

        public UUID(byte[] source, int pos)
        {
            // The field must be assigned before FromBytes, an instance method, may run inside a
            // struct constructor.
            Guid = Zero.Guid;
            FromBytes(source, pos);
        }

        public UUID(ulong val)
        {
            // The eight bytes of val fill the last eight Guid bytes in little-endian order, with
            // the first three fields zero, so new UUID(1UL).GetULong() returns 1.
            byte[] bytes = BitConverter.GetBytes(val);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }
            Guid = new Guid(0, 0, 0, bytes);
        }

        public UUID(UUID val)
        {
            this.Guid = val.Guid;
        }

        #endregion

        #region Casting Operators
        public static explicit operator UUID(string val)
        {
            return new UUID(val);
        }
        #endregion

        public int CompareTo(UUID id)
        {
            return Guid.CompareTo(id.Guid);
        }

        public void FromBytes(byte[] source, int pos)
        {
            // Reads 16 bytes from pos with the first three fields big-endian; for example, bytes
            // 00 00 00 2A give a = 42. Fewer than 16 bytes after pos throws
            // IndexOutOfRangeException.
            int a = (source[pos] << 24) | (source[pos + 1] << 16) | (source[pos + 2] << 8) | source[pos + 3];
            short b = (short)((source[pos + 4] << 8) | source[pos + 5]);
            short c = (short)((source[pos + 6] << 8) | source[pos + 7]);
            Guid = new Guid(a, b, c, source[pos + 8], source[pos + 9], source[pos + 10], source[pos + 11], source[pos + 12], source[pos + 13], source[pos + 14], source[pos + 15]);
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new Byte[16];
            this.ToBytes(bytes, 0);
            return bytes;
        }

        public void ToBytes(byte[] dest, int pos)
        {
            // ToByteArray stores the first three fields little-endian, so their bytes are reversed
            // here to match the big-endian order that FromBytes reads.
            byte[] bytes = Guid.ToByteArray();
            dest[pos + 0] = bytes[3];
            dest[pos + 1] = bytes[2];
            dest[pos + 2] = bytes[1];
            dest[pos + 3] = bytes[0];
            dest[pos + 4] = bytes[5];
            dest[pos + 5] = bytes[4];
            dest[pos + 6] = bytes[7];
            dest[pos + 7] = bytes[6];
            Buffer.BlockCopy(bytes, 8, dest, pos + 8, 8);
        }

        public uint CRC()
        {
            uint retvalue = 0;

            byte[] bytes = this.GetBytes();
            // Sums the four 32-bit words of the byte form, each read little-endian; in an
            // unchecked context the sum wraps past uint.MaxValue.
            retvalue += (uint)((bytes[3] << 24) + (bytes[2] << 16) + (bytes[1] << 8) + bytes[0]);
            retvalue += (uint)((bytes[7] << 24) + (bytes[6] << 16) + (bytes[5] << 8) + bytes[4]);
            retvalue += (uint)((bytes[11] << 24) + (bytes[10] << 16) + (bytes[9] << 8) + bytes[8]);
            retvalue += (uint)((bytes[15] << 24) + (bytes[14] << 16) + (bytes[13] << 8) + bytes[12]);

            return retvalue;
        }

        public ulong GetULong()
        {
            // LLUUID doesn't specify an endianness for ULong operations, we
            // chose little endian because it is the native format on most
            // modern processors
            byte[] guidBytes = Guid.ToByteArray();
            // Bytes 8 to 15 of ToByteArray are the last eight Guid bytes, the same ones the ulong
            // constructor fills.
            return (ulong)(guidBytes[8] + ((ulong)guidBytes[9] << 8) + ((ulong)guidBytes[10] << 16) +
                ((ulong)guidBytes[11] << 24) + ((ulong)guidBytes[12] << 32) + ((ulong)guidBytes[13] << 40) +
                ((ulong)guidBytes[14] << 48) + ((ulong)guidBytes[15] << 56));
        }

        public static UUID Parse( string val)
        {
            return new UUID(val);
        }

        public static bool TryParse(string val, out UUID result)
        {
            // Unlike Parse, null or empty input reports failure here; both failure paths set
            // result to Zero.
            if (string.IsNullOrEmpty(val))
            {
                result = Zero;
                return false;
            }
            try
            {
                result = UUID.Parse(val);
                return true;
            }
            catch (Exception)
            {
                result = Zero;
                return false;
            }
        }

        public static UUID Combine(UUID first, UUID second)
        {
            // Order matters: first fills bytes 0 to 15 and second fills bytes 16 to 31 before
            // hashing. The hash is then read from offset 0, so it must hold at least 16 bytes.
            byte[] data = new byte[32];
            Buffer.BlockCopy(first.GetBytes(), 0, data, 0, 16);
            Buffer.BlockCopy(second.GetBytes(), 0, data, 16, 16);
            return new UUID(Utils.MD5(data), 0);
        }

        public static UUID Random()
        {
            return new UUID(System.Guid.NewGuid());
        }

        public override int GetHashCode()
        {
            return Guid.GetHashCode();
        }

        public override bool Equals(object o)
        {
            // Only a boxed UUID can be equal; a boxed Guid with the same value is not.
            if (!(o is UUID))
                return false;

            UUID uuid = (UUID)o;
            return Guid == uuid.Guid;
        }

        public bool Equals(UUID uuid)
        {
            return Guid == uuid.Guid;
        }

        public override string ToString()
        {
            return Guid.ToString();
        }

        public static bool operator ==(UUID lhs, UUID rhs)
        {
            return lhs.Guid == rhs.Guid;
        }

        public static bool operator !=(UUID lhs, UUID rhs)
        {
            return !(lhs == rhs);
        }

        public static UUID operator ^(UUID lhs, UUID rhs)
        {
            // XORs the byte forms; because ToBytes and FromBytes are inverses, a ^ b ^ b gives
            // back a.
            byte[] lhsb = lhs.GetBytes();
            byte[] rhsb = rhs.GetBytes();
            byte[] output = new byte[16];

            for (int i = 0; i < 16; i++)
            {
                output[i] = (byte)(lhsb[i] ^ rhsb[i]);
            }
            return new UUID(output, 0);
        }

    }
}
