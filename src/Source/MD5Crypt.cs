/*
 * Encrypts and decrypts strings with TripleDES, exchanging ciphertext as Base64. Both methods
 * build the same cipher: the 16-byte MD5 hash of the UTF-8 bytes of the constant is the key, with
 * ECB mode and PKCS7 padding. Descriptografar therefore reverses Criptografar only when both use
 * the same constant.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text;
using System;

namespace PBCall
{
    class MD5Crypt
    {
        #region Cryptography
        private const string senha = "CHANGE_ME_KEY";

        public static string Criptografar(string Message)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            // MD5 always yields 16 bytes, which TripleDES accepts as a two-part key.
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(senha));
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            // ECB uses no IV, so equal plaintexts always encrypt to equal Base64 text.
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            byte[] DataToEncrypt = UTF8.GetBytes(Message);
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Results = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                // Clear runs in finally, so key material is released even when the transform
                // throws.
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }
            // PKCS7 pads to 8-byte blocks, so "hello" (5 bytes) becomes 8 bytes and then 12 Base64
            // characters.
            return Convert.ToBase64String(Results);
        }

        public static string Descriptografar(string Message)
        {
            byte[] Results;
            UTF8Encoding UTF8 = new UTF8Encoding();
            MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes(senha));
            TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            byte[] DataToDecrypt = Convert.FromBase64String(Message);
            try
            {
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                // A different key or altered ciphertext usually fails the padding check and throws
                // CryptographicException.
                Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            }
            finally
            {
                TDESAlgorithm.Clear();
                HashProvider.Clear();
            }

            return UTF8.GetString(Results);
        }
        #endregion
    }
}
