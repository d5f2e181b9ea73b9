using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace WelsaRex
{
    /// <summary>
    /// Contains miscellaneous helper functions and constants for encryption.
    /// 
    /// API A5DIAG: LOG PUBLIC
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// The default DataProtectionScope used by methods in this class. Will decrypt the same under the current user.
        /// </summary>
        /// <remarks></remarks>
        private const DataProtectionScope Scope = DataProtectionScope.CurrentUser;

        /// <summary>Zeroes out the memory pointed to by the given string.</summary>
        /// <param name="Destination">The string whose memory should be zeroed out.</param>
        /// <param name="Length">The number of bytes to zero out, two for each character. The string is
        /// passed as a pointer to its own characters, not to a copy. If this number is larger
        /// than the string's length, other memory locations will be written to which may result in application crashes.</param>
        /// <returns>True if the memory was zeroed out, otherwise false.</returns>
        /// <remarks>See http://msdn.microsoft.com/en-us/library/windows/desktop/aa366720(v=vs.85).aspx</remarks>
        /// <example>ZeroMemory(password, Len(password))</example>
        [DllImport("KERNEL32.DLL", EntryPoint = "RtlZeroMemory")]
        public static extern bool ZeroMemory([MarshalAs(UnmanagedType.LPWStr)] string Destination, int Length);



        public static int ComputePercentage(long Complete, long Total)
        {
            double Numerator = Complete;
            double Denominator = Total;
            double Percent = (Total < 1) ? 0 : (Numerator / Denominator) * 100;

            return (int)Percent;
        }

        public static string GenerateRandomKeyString(int KeyLength)
        {
            Byte[] Bytes=new Byte[KeyLength];
            RNGCryptoServiceProvider Provider=new RNGCryptoServiceProvider();
            Provider.GetBytes(Bytes);

            StringBuilder Builder=new StringBuilder(KeyLength*2);
            foreach (byte Value in Bytes)
            {
                Builder.Append(String.Format("{0:X2}", Value));
            }

            return Builder.ToString();
        }

        public static string GenerateSHA1KeyString()
        {
            return GenerateRandomKeyString(64);
        }

        public static string GenerateAESKeyString()
        {
            return GenerateRandomKeyString(32);
        }

        public static string Generate3DESKeyString()
        {
            return GenerateRandomKeyString(24);
        }

        public static string GenerateRandomKeyString(string Type)
        {
            if (String.Compare(Type, "SHA1", true) == 0)
            {
                return GenerateSHA1KeyString();
            }
            else if (String.Compare(Type, "AES", true) == 0)
            {
                return GenerateAESKeyString();
            }
            else if (String.Compare(Type, "3DES", true) == 0)
            {
                return Generate3DESKeyString();
            }
            else
            {
                throw new Exception(String.Format("Unexpected key type '{0}' in GenerateRandomKeyString", Type));
            }
        }

        /// <summary>
        /// Protects the unencrypted string into ciphertext (encrypted) that can only be decrypted under the same user account that encrypted it.
        /// </summary>
        /// <param name="text">The string to encrypt.</param>
        /// <returns>The encrypted string.</returns>
        public static string MachineEncrypt(this string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            byte[] userData = Encoding.Unicode.GetBytes(text);
            byte[] encryptedData = ProtectedData.Protect(userData, null, Scope);
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Decrypts the given ciphertext into unencrypted text.
        /// </summary>
        /// <param name="cipher">The ciphertext to decrypt</param>
        /// <returns>The decrypted string.</returns>
        public static string MachineDecrypt(this string cipher)
        {
            if (cipher == null)
            {
                throw new ArgumentNullException("cipher");
            }

            byte[] encryptedData = Convert.FromBase64String(cipher);
            byte[] userData = ProtectedData.Unprotect(encryptedData, null, Scope);
            return Encoding.Unicode.GetString(userData);
        }
   
        public static void RSAEncrypt(out byte[] EncryptedBlock, byte[] Input, string Key)
        {
            CspParameters CSPParams =new CspParameters();
            CSPParams.ProviderType = 1;
            RSACryptoServiceProvider RSA=new RSACryptoServiceProvider(CSPParams);
            RSA.FromXmlString(Key);
            EncryptedBlock = RSA.Encrypt(Input, false);
        }

        public static void RSAEncrypt(out byte[] EncryptedBlock, string Input, string Key)
        {
            UTF8Encoding BytesConverter=new UTF8Encoding();
            byte[] ByteInput = BytesConverter.GetBytes(Input.ToCharArray());

            RSAEncrypt(out EncryptedBlock, ByteInput, Key);
        }

        public static void RSADecrypt(out byte[] DecryptedBlock, byte[] Input, string Key)
        {
            try
            {
                CspParameters CSPParams=new CspParameters();
                CSPParams.ProviderType = 1;
                RSACryptoServiceProvider RSA=new RSACryptoServiceProvider(CSPParams);
                RSA.FromXmlString(Key);
                DecryptedBlock = RSA.Decrypt(Input, false);
            }
            catch (CryptographicException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void RSADecrypt(out string DecryptedString, byte[] Input, string Key)
        {
            UTF8Encoding BytesConverter=new UTF8Encoding();
            byte[] DecryptedBytes=null;

            RSADecrypt(out DecryptedBytes, Input, Key);

            DecryptedString = BytesConverter.GetString(DecryptedBytes);
        }

        public static void GenerateKeyPair(out string PublicKey, out string PrivateKey)
        {
            CspParameters CSPParams = new CspParameters();
            CSPParams.ProviderType = 1;
            CSPParams.KeyContainerName = "KeyContainer";
            CSPParams.Flags = CspProviderFlags.UseMachineKeyStore;
            CSPParams.ProviderName = "Microsoft Strong Cryptographic Provider";

            RSACryptoServiceProvider RSA=new RSACryptoServiceProvider(CSPParams);
            RSA.PersistKeyInCsp = false;
            string Private = RSA.ToXmlString(true);
            string Public = RSA.ToXmlString(false);
            // Releases the key, so that the next call does not load it again from the container.
            RSA.Clear();

            // Write out the key pair
            PrivateKey = Private;
            PublicKey = Public;
        }

        public static string GenerateTripleDESEncryptionKey()
        {
            // Generates a 24 character TripleDES key string. The key is read back as ASCII, so
            // each byte is kept to 7 bits.
            TripleDES Provider = TripleDES.Create();
            byte[] Key = Provider.Key;
            for (int i = 0; i < Key.Length; i++) Key[i] &= 0x7F;
            return  System.Text.Encoding.ASCII.GetString(Key);
        }

        internal static void TransformFile(string InputFile, string OutputFile, string Key, bool Encrypt= true)
        {
            FileStream SourceFile=null;
            FileStream OutputStream=null;
            CryptoStream CryptoStream=null;
            TripleDESCryptoServiceProvider Transform=null;
            ICryptoTransform Encryptor=null;


            try
            {
                // Setup Objects
                SourceFile = new FileStream(InputFile, FileMode.Open, FileAccess.Read);
                OutputStream = new FileStream(OutputFile, FileMode.Create, FileAccess.Write);
                Transform = new TripleDESCryptoServiceProvider();
                Transform.Key = System.Text.Encoding.ASCII.GetBytes(Key);
                Transform.IV = System.Text.Encoding.UTF8.GetBytes(Key.ToCharArray(), 0, 8);

                if (Encrypt == true)
                {
                    Encryptor = Transform.CreateEncryptor();
                }
                else
                {
                    Encryptor = Transform.CreateDecryptor();
                }

                CryptoStream = new CryptoStream(OutputStream, Encryptor, CryptoStreamMode.Write);

                // Read from Input and Encrypt.
                int Count=0;
                int BufferSize=4 * 1024;
                byte[] FileBuffer=new byte[BufferSize];

                do
                {
                    Count = SourceFile.Read(FileBuffer, 0, BufferSize);
                    if (Count != 0)
                    {
                        CryptoStream.Write(FileBuffer, 0, Count);
                    }
                } while (Count != 0);

                // All Done. close off all objects and exit.
                CryptoStream.FlushFinalBlock();
            }
            catch (CryptographicException)
            {
                throw;
            }
            finally
            {
                if (Encryptor != null) Encryptor.Dispose();
                if (CryptoStream != null) CryptoStream.Close();
                if (SourceFile != null) SourceFile.Close();
                if (OutputStream != null) OutputStream.Close();
                if (Transform != null) Transform.Clear();
            }
        }

        internal static void TransformMemoryBlock(out byte[] Output, byte[] Input, string Key, bool Encrypt=true)
        {
            MemoryStream MemStream=null;
            CryptoStream CryptoStream = null;
            TripleDESCryptoServiceProvider Transform = null;
            ICryptoTransform Encryptor = null;

            try
            {
                // Setup Objects
                Transform = new TripleDESCryptoServiceProvider();
                Transform.Key = System.Text.Encoding.ASCII.GetBytes(Key);
                Transform.IV = System.Text.Encoding.UTF8.GetBytes(Key.ToCharArray(), 0, 8);

                MemStream = new MemoryStream();

                if (Encrypt == true)
                {
                    Encryptor = Transform.CreateEncryptor();
                }
                else
                {
                    Encryptor = Transform.CreateDecryptor();
                }

                CryptoStream = new CryptoStream(MemStream, Encryptor, CryptoStreamMode.Write);

                // Read from Input and Encrypt.
                CryptoStream.Write(Input, 0, Input.Length);

                // All Done. close off all objects and exit.
                CryptoStream.FlushFinalBlock();

                //Now read the buffer back in and return it
                Output = MemStream.ToArray();
            }
            catch (CryptographicException)
            {
                throw;
            }
            finally
            {
                if (Encryptor != null) Encryptor.Dispose();
                if (CryptoStream != null) CryptoStream.Close();
                if (MemStream != null) MemStream.Close();
                if (Transform != null) Transform.Clear();
            }
        }

        public static void TripleDESEncryptFile(string InputFile, string OutputFile, string Key)
        {
            TransformFile(InputFile, OutputFile, Key, true);
        }

        public static void TripleDESEncrypt(out byte[] Output,byte[] Input, string Key)
        {
            TransformMemoryBlock(out Output, Input, Key);
        }

        public static void TripleDESEncrypt(out byte[] Output, string Input, string Key)
        {

            UTF8Encoding BytesConverter=new UTF8Encoding();
            byte[] ByteInput = BytesConverter.GetBytes(Input.ToCharArray());

            TransformMemoryBlock(out Output, ByteInput, Key);
        }

        public static void TripleDESEncrypt(out string Output, byte[] Input, string Key)
        {
            byte[] OutputBytes=null;
  
            TripleDESEncrypt(out OutputBytes, Input, Key);
            Output = Convert.ToBase64String(OutputBytes);
        }
        public static void TripleDESEncrypt(out string Output, string Input, string Key)
        {
            byte[] OutputBytes=null;

            TripleDESEncrypt(out OutputBytes, Input, Key);
            Output = Convert.ToBase64String(OutputBytes);
            
        }

        public static void TripleDESDecryptFile(string InputFile, string OutputFile, string Key)
        {
            TransformFile(InputFile, OutputFile, Key, false);
        }

        public static void TripleDESDecrypt(out byte[] Output, byte[] Input, string Key)
        {
            TransformMemoryBlock(out Output, Input, Key, false);
        }

        public static void TripleDESDecrypt(out string Output, byte[] Input, string Key)
        {
            UTF8Encoding BytesConverter=new UTF8Encoding();
            byte[] DecryptedBytes=null;

            TransformMemoryBlock(out DecryptedBytes, Input, Key, false);

            Output = BytesConverter.GetString(DecryptedBytes);
        }

        public static void TripleDESDecrypt(out byte[] Output, string Input, string Key)
        {
            //---Bytes are computed as base 64 representations
            //---We need to convert back to an array of real bytes first
            byte[] InputBytes = Convert.FromBase64String(Input);

            TransformMemoryBlock(out Output, InputBytes, Key, false);
        }

        public static void TripleDESDecrypt(out string Output, string Input, string Key)
        {
            
            UTF8Encoding BytesConverter=new UTF8Encoding();
            byte[] InputBytes = Convert.FromBase64String(Input);
            byte[] DecryptedBytes=null;

            TransformMemoryBlock(out DecryptedBytes, InputBytes, Key, false);

            Output = BytesConverter.GetString(DecryptedBytes);
        }
    }
}
