using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Management
{
    /** 用户数据和日记描述文件的加密解密，输出为一行Base64文本 */
    public class JhEncrypt
    {
        /// <summary>
        /// ASCII gives one byte per character, so these 16-character strings make a 16-byte AES key
        /// and a 16-byte IV.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("Dz8#qL2!vR7@kW4$");
        private static readonly byte[] IV = Encoding.ASCII.GetBytes("m3T^pX9&cN1*hB6%");

        /** 加密 */
        public static string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(Key, IV))
            {
                // PKCS7 padding rounds up to whole 16-byte blocks: 5 bytes of text give 16 bytes,
                // which is 24 Base64 characters.
                return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /** 解密，不是Encrypt输出的文本会抛出异常 */
        public static string Decrypt(string text)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(Key, IV))
            {
                byte[] plain = decryptor.TransformFinalBlock(data, 0, data.Length);
                // Throws on bytes that are not valid UTF-8 instead of substituting characters.
                return new UTF8Encoding(false, true).GetString(plain);
            }
        }
    }
}
