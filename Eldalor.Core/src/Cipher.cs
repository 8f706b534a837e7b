using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Eldalor.Core
{
    /// <summary>
    /// Encrypts text with AES under a key derived from a pass phrase; the result is Base64 of the
    /// salt, the IV and the cipher text. The default pass phrase is the one the server context
    /// registers with, so a password stored by either form reads back with the other.
    /// </summary>
    public class Cipher
    {
        private const string DefaultKey = "CIPHER_KEY_PLACEHOLDER";
        private const int SaltSize = 16;
        private const int Iterations = 1000;

        private readonly string key;

        public Cipher() : this(DefaultKey)
        {
        }

        public Cipher(string key)
        {
            this.key = key;
        }

        public string EncryptString(string plainText)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            using (var aes = CreateAes(salt))
            {
                aes.GenerateIV();
                using (var output = new MemoryStream())
                {
                    output.Write(salt, 0, salt.Length);
                    output.Write(aes.IV, 0, aes.IV.Length);
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var bytes = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                        crypto.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }

        public string DecryptString(string cipherText)
        {
            var data = Convert.FromBase64String(cipherText);
            var salt = new byte[SaltSize];
            Array.Copy(data, salt, SaltSize);

            using (var aes = CreateAes(salt))
            {
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, SaltSize, iv, 0, iv.Length);
                aes.IV = iv;
                var offset = SaltSize + iv.Length;
                using (var decryptor = aes.CreateDecryptor())
                {
                    var bytes = decryptor.TransformFinalBlock(data, offset, data.Length - offset);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
        }

        private Aes CreateAes(byte[] salt)
        {
            var aes = Aes.Create();
            using (var derived = new Rfc2898DeriveBytes(key, salt, Iterations))
            {
                aes.Key = derived.GetBytes(aes.KeySize / 8);
            }
            return aes;
        }
    }
}
