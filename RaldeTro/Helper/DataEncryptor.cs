using System;
using System.Linq;
using System.Text;
#region System Namespace
using System.Security.Cryptography;
using System.IO;
#endregion

namespace RaldeTro.Helper
{
    /// <summary>
    /// Beinhaltet statische Methoden dienend für Datenverschlüsselung
    /// </summary>
    static class DataEncryptor
    {
        /// <summary>
        /// Méthode statique mit DataEncryptor#.. aufzurufen. Schreibt übergebenen Datenstring in BinärFile.
        /// Datei wird überschrieben
        /// </summary>
        /// <param name="data"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static int EncryptDataString(string data, string path)
        {

            byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(data);
            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate))
            {
                byte[] entropy = GetEntropy();
                // LocalMachine scope lets any account on this computer decrypt, but no other computer
                // can.
                int count = EncryptDataToStream(
                    Buffer, entropy,
                    DataProtectionScope.LocalMachine,
                    fs
                );
                // Cuts off what is left of an older, longer file.
                fs.SetLength(fs.Position);
                return count;
            }
        }
        /// <summary>
        /// Decrypts the whole file.
        /// </summary>
        internal static string DecryptDataFromeFile(string path)
        {
            return DecryptDataFromeFile(path, (int)new FileInfo(path).Length);
        }
        /// <summary>
        /// Methode statisch aufzurufen. Gibt entschlüsselte Datei gängiger String aus. Keyfile wird NICHT überschrieben oder sonst verändert.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static string DecryptDataFromeFile(string path, int length)
        {
            // At most length bytes are read.
            using (FileStream fs2 = new FileStream(path, FileMode.Open))
            {
                byte[] decryptedData = DecryptDataFromStream(
                    GetEntropy(), DataProtectionScope.LocalMachine,
                    fs2, length
                );
                //Convert bytes to string
                return System.Text.Encoding.UTF8.GetString(decryptedData);
            }
        }

        /// <summary>
        /// Create 16 bytes of random entropy.
        /// </summary>
        /// <returns>16 bytes of random entropy.</returns>
        private static byte[] CreateRandomEntropy()
        {
            byte[] buffer = new byte[16];
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // Fill buffer with random bytes.
            rng.GetBytes(buffer);
            // Return the random data.
            return buffer;
        }

        /// <summary>
        /// Returns the fixed additional entropy used for encryption and decryption.
        /// </summary>
        /// <returns>The entropy bytes.</returns>
        private static byte[] GetEntropy()
        {
            return System.Text.Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");
        }

        /// <summary>
        /// Generates an encrypted string and writes it to a stream.
        /// </summary>
        /// <param name="Buffer">The value to be stored in an encrypted format.</param>
        /// <param name="Entropy">The additional entropy used to encrypt the data
        /// by using the Initialization Vector(IV).</param>
        /// <param name="Scope">The DataProtectionScope </param>
        /// <param name="S">The stream where the encrypted string will be written.</param>
        /// <returns>Count of write byte</returns>
        private static int EncryptDataToStream(byte[] Buffer, byte[] Entropy,
            DataProtectionScope Scope, Stream S)
        {
            if (Buffer == null)
                throw new ArgumentNullException("Buffer");
            if (Buffer.Length <= 0)
                throw new ArgumentException("Buffer");
            if (Entropy == null)
                throw new ArgumentNullException("Entropy");
            if (Entropy.Length <= 0)
                throw new ArgumentException("Entropy");
            if (S == null)
                throw new ArgumentNullException("S");

            int Length = 0;
            //Encrypt the data using the given DataProtectionScope. 
            byte[] encryptedData = ProtectedData.Protect(Buffer, Entropy, Scope);
            // When the stream is not writable nothing is written and 0 is returned.
            if (S.CanWrite && encryptedData != null)
            {
                S.Write(encryptedData, 0, encryptedData.Length);
                Length = encryptedData.Length;
            }

            return Length;

        }

        /// <summary>
        /// Reads a encrypted string from a stream.
        /// </summary>
        /// <param name="Entropy">The additional entropy used to encrypt the data
        /// by using the Initialization Vector(IV).</param>
        /// <param name="Scope">The DataProtectionScope </param>
        /// <param name="S">The stream where the encrypted string will be read.</param>
        /// <returns></returns>
        internal static byte[] DecryptDataFromStream(byte[] Entropy,
            DataProtectionScope Scope, Stream S, int Length)
        {


            if (S == null)
                throw new ArgumentNullException("S");
            if (Length <= 0)
                throw new ArgumentException("Length");

            if (Entropy == null)
                throw new ArgumentNullException("Entropy");
            if (Entropy.Length <= 0)
                throw new ArgumentException("Entropy");

            byte[] decryptedData;
            byte[] encryptedData = new byte[Length];
            if (S.CanRead)
            {
                // Only the bytes that Read returned are decrypted; Length is an upper bound.
                int read = S.Read(encryptedData, 0, Length);
                decryptedData = ProtectedData.Unprotect(encryptedData.Take(read).ToArray(), Entropy, Scope);
            }
            else
            {
                throw new IOException("Could not read the stream.");
            }
            return decryptedData;
        }


    }
}
