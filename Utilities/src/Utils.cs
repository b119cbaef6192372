using System.Security.Cryptography;

namespace Utilities
{
    public static class Utils
    {
        /// <summary>
        /// The 16-byte MD5 digest of the data.
        /// </summary>
        public static byte[] MD5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return md5.ComputeHash(data);
        }
    }
}
