/*
 * Hashes bytes or UTF-8 text with MD5 and gives the digest as uppercase hex; the text and
 * 16-character forms all go through GetMD5Hash_32.
 */
using System.Security.Cryptography;
using System.Text;

namespace JalveMex.Helper
{
    /// <summary>
    /// MD5校验：32位为完整的16字节摘要（大写十六进制），16位取其中间8字节
    /// </summary>
    public static class MD5Encrypt
    {
        public static string GetMD5Hash_32(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(data))
                {
                    // X2 gives two uppercase digits per byte, so the 16-byte digest becomes 32
                    // characters.
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }

        public static string GenerateMD5(string text)
        {
            return GetMD5Hash_32(Encoding.UTF8.GetBytes(text));
        }

        public static string GetMD5Hash(byte[] data)
        {
            // Characters 8 through 23 of the 32-character string are the hex of digest bytes 4
            // through 11.
            return GetMD5Hash_32(data).Substring(8, 16);
        }

        public static string Encrypt16(string text)
        {
            return GetMD5Hash(Encoding.UTF8.GetBytes(text));
        }
    }
}
