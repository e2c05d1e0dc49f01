/*
 * Encrypts and decrypts strings with Triple DES in ECB mode with PKCS7 padding, and carries the
 * ciphertext as Base64 text. Both methods build the cipher key the same way, by MD5-hashing the
 * UTF-8 bytes of the shared key string, so Desencriptar reverses Encriptar. Each returns an empty
 * string instead of throwing when any step fails.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CajaAdicional.Security
{
    public static class Seguridad
    {
        /// <summary>
        /// Both methods hash this value into the cipher key, so text decrypts back only under the
        /// same value it was encrypted with.
        /// </summary>
        private static string key = "YOUR_SHARED_KEY";
        public static string Encriptar(string texto)
        {
            try
            {
                byte[] keyArray;
                byte[] Arreglo_a_Cifrar = Encoding.UTF8.GetBytes(texto);
               
                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();

                var tdes = new TripleDESCryptoServiceProvider
                {
                    Key = keyArray,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                var cTransform = tdes.CreateEncryptor();
                // PKCS7 pads to the 8-byte block. Five input bytes give 8 cipher bytes (12 Base64
                // characters), and eight input bytes give 16, because a full padding block is
                // added.
                byte[] ArrayResultado = cTransform.TransformFinalBlock(Arreglo_a_Cifrar, 0, Arreglo_a_Cifrar.Length);
                tdes.Clear();

                texto = Convert.ToBase64String(ArrayResultado, 0, ArrayResultado.Length);
            }
            catch (Exception)
            {
                // This is reached, for example, on null input. Even an empty string encrypts to
                // one 8-byte block, so an empty result from this method always means failure.
                return string.Empty;
            }
            return texto;

        }

        public static string Desencriptar(string textoEncriptado)
        {
            try
            {
                byte[] keyArray;

                byte[] Array_a_Descifrar = Convert.FromBase64String(textoEncriptado);

                var hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(Encoding.UTF8.GetBytes(key));
                hashmd5.Clear();

                var tdes = new TripleDESCryptoServiceProvider
                {
                    Key = keyArray,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                ICryptoTransform cTransform = tdes.CreateDecryptor();
                byte[] resultArray = cTransform.TransformFinalBlock(Array_a_Descifrar, 0, Array_a_Descifrar.Length);
                tdes.Clear();

                textoEncriptado = Encoding.UTF8.GetString(resultArray);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return textoEncriptado;
        }
    }
}
