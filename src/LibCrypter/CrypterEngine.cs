using System;
using System.Security.Cryptography;
using System.IO;

namespace LibCrypter
{
    /// <summary>
    /// The file encryption engine
    /// </summary>
    public class CrypterEngine
    {
        private static string secretKey = "YOUR_SECRET_PHRASE";
        public string Phrase
        {
            set
            {
                phrase = value;
                GenerateKey(phrase);
            }
        }

        string phrase = "";
        byte[] initVectorBuffer;
        byte[] secretKeyBuffer;
        public CrypterEngine()
        {
            Phrase = secretKey;
        }

        /// <summary>
        /// Encrypt the given string and
        /// return it in the byte array.
        /// </summary>
        /// <param name="aStrData">The string to encrypt.</param>
        /// <returns>The byte array containing encrypted value.</returns>
        public byte[] Encrypt(string aStrData)
        {
            byte[] returnValue = null;
            try
            {
                if (aStrData.Length > 0)
                {
                    byte[] dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(aStrData);
                    returnValue = Transform(dataToEncrypt, TransformType.ENCRYPT);
                }
            }
            catch (System.Exception ex)
            { throw ex; }

            return returnValue;
        }

        /// <summary>
        /// Encrypt the given byte array and
        /// returns it in the byte array.
        /// </summary>
        /// <param name="input">The array containing bytes 
        /// to encrypt.</param>
        /// <returns>The byte array containing encrypted value.</returns>
        public byte[] Encrypt(byte[] input)
        {
            byte[] returnValue = null;
            try
            {
                if (input != null)
                {
                    returnValue = Transform(input, TransformType.ENCRYPT);
                }
            }
            catch (System.Exception ex)
            { throw ex; }

            return returnValue;
        }

        /// <summary>
        /// Decrypt the given byte array to string data and returns in a string.
        /// </summary>
        /// <param name="aBuffer">The array containing bytes to decrypt.</param>
        /// <returns>Decrypted value in a string.</returns>
        public string Decrypt(byte[] aBuffer)
        {
            try
            {
                byte[] arrResult = Transform(aBuffer, TransformType.DECRYPT);
                return System.Text.Encoding.UTF8.GetString(arrResult);
            }
            catch (System.Exception ex)
            { throw ex; }
        }
        /// <summary>
        /// Decrypt the given byte array to string data and returns it in a byte array
        /// </summary>
        /// <param name="aBuffer">The array containing bytes to decrypt.</param>
        /// <returns>Decrypted value in a byte array.</returns>
        public byte[] DecryptInByte(byte[] aBuffer)
        {
            try
            {
                return Transform(aBuffer, TransformType.DECRYPT);
            }
            catch (System.Exception ex)
            { throw ex; }
        }
        #region Private Methods

        /// <summary>
        /// Generage a byte array using given string values.
        /// </summary>
        /// <param name="aSecretPhrase">Input secret key.</param>
        private void GenerateKey(String aSecretPhrase)
        {
            this.secretKeyBuffer = new Byte[24];
            this.initVectorBuffer = new Byte[16];

            byte[] arrayData = System.Text.Encoding.ASCII.GetBytes(aSecretPhrase);

            SHA384Managed myAlgorithm = new SHA384Managed();
            myAlgorithm.ComputeHash(arrayData);
            byte[] arrHashedKey = myAlgorithm.Hash;

            for (int iLoop = 0; iLoop < 24; iLoop++)
            {
                secretKeyBuffer[iLoop] = arrHashedKey[iLoop];
            }
            for (int iLoop = 24; iLoop < 40; iLoop++)
            {
                initVectorBuffer[iLoop - 24] = arrHashedKey[iLoop];
            }
        }

        /// <summary>
        /// Encrypts/decrypts using the given byte array
        /// </summary>
        /// <param name="input">The array containing bytes 
        /// to encrypt/decrypt.</param>
        /// <param name="transformType">The type of transform to perform.</param>
        /// <returns>byte array result</returns>
        private byte[] Transform(byte[] input, TransformType transformType)
        {
            CryptoStream cs = null;
            RijndaelManaged mCrypt = null;
            ICryptoTransform ict = null;
            MemoryStream ms = null;
            try
            {
                mCrypt = new RijndaelManaged();
                mCrypt.Key = this.secretKeyBuffer;
                mCrypt.IV = this.initVectorBuffer;

                if (transformType == TransformType.ENCRYPT)
                {
                    ict = mCrypt.CreateEncryptor();
                    ms = new System.IO.MemoryStream();

                    cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
                    //write the encrypted data to the memory stream
                    cs.Write(input, 0, input.Length);
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
                else if (transformType == TransformType.DECRYPT)
                {
                    //get the decryptor
                    ict = mCrypt.CreateDecryptor();
                    ms = new MemoryStream();

                    cs = new CryptoStream(ms, ict, CryptoStreamMode.Write);
                    //write the encoded data to the memory stream (decoding will occur now)
                    cs.Write(input, 0, input.Length);
                    //strip off padding character(s)
                    cs.FlushFinalBlock();
                    return ms.ToArray();
                }
                else
                {
                    return null;
                }
            }
            catch (CryptographicException)
            {
                throw new System.Security.Cryptography.CryptographicException("Secret Phrase is invalid.");
            }
            finally
            {
                if (mCrypt != null)
                    mCrypt.Clear();

                if (ict != null)
                    ict.Dispose();
                //close the output streams
                if (cs != null)
                    try { cs.Close(); } catch (CryptographicException) { } // a failed final block fails again here
                if (ms != null)
                    ms.Close();
            }
        }


        private enum TransformType
        {
            ENCRYPT = 0,
            DECRYPT = 1
        }
        #endregion

        /// <summary>
        /// Writes the given raw to the given path.
        /// will create any directories neeed to create file
        /// in the given path.
        /// </summary>
        /// <param name="aFilePath">Path to store the file.</param>
        /// <param name="aBuffer">Data to write in the byte array.</param>
        public void WriteToFile(string aFilePath, byte[] aBuffer)
        {
            System.IO.FileStream fstrLicense = null;
            try
            {
                string directory = Path.GetDirectoryName(aFilePath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    System.IO.DirectoryInfo dirInfo = Directory.CreateDirectory(directory);
                    dirInfo.Attributes = System.IO.FileAttributes.Hidden | FileAttributes.Directory;
                }
                fstrLicense = new System.IO.FileStream(aFilePath, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
                fstrLicense.SetLength(aBuffer.Length);
                fstrLicense.Write(aBuffer, 0, aBuffer.Length);
                fstrLicense.Flush();

                File.SetAttributes(aFilePath, FileAttributes.Hidden);
            }
            catch (System.Exception)
            {
                if (fstrLicense != null)
                    fstrLicense.Close();
                throw;
            }
            if (fstrLicense != null)
                fstrLicense.Close();
        }
        /// <summary>
        /// Reads the full contents a given file path into a byte array.
        /// </summary>
        /// <param name="aFilePath">Path to the file.</param>
        /// <returns>Byte array containg raw file contents.</returns>
        public byte[] ReadFromFile(string aFilePath)
        {
            System.IO.FileStream fstrLicense = null;
            byte[] buffer = null;
            try
            {
                fstrLicense = new System.IO.FileStream(aFilePath, System.IO.FileMode.Open, FileAccess.Read);
                buffer = ReadFully(fstrLicense);
            }
            catch (System.Exception)
            {
            }
            if (fstrLicense != null)
                fstrLicense.Close();

            return buffer;
        }

        private byte[] ReadFully(System.IO.Stream stream)
        {
            int initialLength = 32768;

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }
    }
}
