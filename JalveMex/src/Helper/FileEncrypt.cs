/*
 * Turns an encrypted file on disk into its plaintext string in one call, and FileEncryptType gives
 * callers numeric codes for the three file kinds.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace JalveMex.Helper
{
    /// <summary>
    /// 加密文件类型：授权文件（Licence.key）、租赁文件（.key）、客户文件（.Skey）
    /// </summary>
    public static class FileEncryptType
    {
        public const int Licence = 0;
        public const int Key = 1;
        public const int SKey = 2;
    }

    /// <summary>
    /// 加密文件：前16字节为IV，其后为AES-256-CBC（PKCS7）密文，明文为XML文本。
    /// 无法解密的文件抛出异常，由调用方处理
    /// </summary>
    public static class FileEncrypt
    {
        /// <summary>
        /// The 32-byte SHA-256 digest of a fixed UTF-8 string is the key, so Aes runs as AES-256;
        /// it is computed once, when the class is first used.
        /// </summary>
        private static readonly byte[] key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("DalriRex.FileEncrypt"));

        public static string Decrypt(string path, int type)
        {
            byte[] data = File.ReadAllBytes(path);
            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[16];
                // A file shorter than 16 bytes makes Array.Copy throw before any decryption is
                // tried.
                System.Array.Copy(data, iv, 16);
                aes.Key = key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    // Decrypting everything after the IV in one call lets TransformFinalBlock
                    // strip the PKCS7 padding; a wrong key or damaged data usually fails that
                    // padding check with CryptographicException.
                    byte[] plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
