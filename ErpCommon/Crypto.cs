/*
 * Thin wrappers over the framework's MD5 hash and DES cipher; each call creates and disposes its
 * own algorithm object.
 */
using System.Security.Cryptography;
using System.Text;

namespace ErpCommon
{
    public static class MD5
    {
        public static byte[] EncryptByte(byte[] data)
        {
            // Returns the 16-byte digest.
            using (var md5 = System.Security.Cryptography.MD5.Create()) return md5.ComputeHash(data);
        }
    }

    /// <summary>
    /// DES-CBC，PKCS7填充，8字节密钥同时作为向量
    /// </summary>
    public static class Des
    {
        public static byte[] DesEncryptByte(string data, byte[] key)
        {
            // Encoding.Default is the system code page, so the same text can encrypt differently
            // on machines with different settings.
            return DesEncryptByte(Encoding.Default.GetBytes(data), key);
        }

        public static byte[] DesEncryptByte(byte[] data, byte[] key)
        {
            // The key must be 8 bytes for DES; PKCS7 padding always adds 1 to 8 bytes, so 10 bytes
            // of input encrypt to 16, and 8 bytes also encrypt to 16.
            using (var des = Create(key)) return des.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] DesDecrypt(byte[] data, byte[] key)
        {
            using (var des = Create(key)) return des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length);
        }

        private static DES Create(byte[] key)
        {
            DES des = DES.Create();
            des.Mode = CipherMode.CBC;
            des.Padding = PaddingMode.PKCS7;
            des.Key = key;
            des.IV = key;
            return des;
        }
    }
}
