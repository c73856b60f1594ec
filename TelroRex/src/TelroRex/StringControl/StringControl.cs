/*
 * Static helpers turn a dotted address into four bytes, encrypt files and strings with DES, and
 * create and use RSA key pairs passed as XML. The DES routines share one scheme: the key text is
 * UTF-8 encoded and stretched by ResizeBytesArray into both the key and the IV, so decryption
 * needs the same key text. File routines write a file beside the input and keep the input. Cipher
 * text from both string DES and RSA travels as Base64.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace TelroRex.StringControl
{
    public partial class StringControl
    {
        public StringControl()
        {
        }


        // string -> byte
        public static byte[] GetAddressBytes(string data)
        {
            string[] temp;
            byte[] byteIP;
            temp = data.Split('.');
            byteIP = new byte[4];
            byteIP[0] = Convert.ToByte(temp[0]);
            byteIP[1] = Convert.ToByte(temp[1]);
            byteIP[2] = Convert.ToByte(temp[2]);
            byteIP[3] = Convert.ToByte(temp[3]);
            return byteIP;
        }



        //DES encryption & decryption(Path)
        public static void EncryptFile(string fileName, string key)
        {
            FileStream plainFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            byte[] plainByte = new byte[plainFile.Length];
            plainFile.Read(plainByte, 0, plainByte.Length);
            plainFile.Close();

            //DES
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            // DES takes 8 key bytes and 8 IV bytes, so the key "key" becomes k,e,y,k,e,y,k,e for
            // both. An empty key has no bytes to repeat, so ResizeBytesArray divides by zero.
            byte[] tmpBytes = Encoding.UTF8.GetBytes(key);
            desProvider.Key = ResizeBytesArray(tmpBytes, desProvider.Key.Length);
            desProvider.IV = ResizeBytesArray(tmpBytes, desProvider.IV.Length);

            string encFileName = fileName + ".enc";
            FileStream encFile = new FileStream(encFileName, FileMode.Create, FileAccess.Write);
            ICryptoTransform encryptor = desProvider.CreateEncryptor();
            CryptoStream cs = new CryptoStream(encFile, encryptor, CryptoStreamMode.Write);
            cs.Write(plainByte, 0, plainByte.Length);
            // Closing the CryptoStream writes the final PKCS7-padded block, so the output length
            // rounds up to the next multiple of 8: 13 bytes give 16, and 16 give 24.
            cs.Close();
            encFile.Close();
        }

        public static void DecryptFile(string fileName, string key)
        {
            //DES
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            byte[] tmpBytes = Encoding.UTF8.GetBytes(key);
            desProvider.Key = ResizeBytesArray(tmpBytes, desProvider.Key.Length);
            desProvider.IV = ResizeBytesArray(tmpBytes, desProvider.IV.Length);

            FileStream encFile = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            ICryptoTransform decryptor = desProvider.CreateDecryptor();
            CryptoStream cs = new CryptoStream(encFile, decryptor, CryptoStreamMode.Read);

            string decFileName;
            // The check ignores case, so "a.txt.ENC" is written back as "a.txt", replacing any
            // file of that name.
            if (fileName.ToLower().EndsWith(".enc"))
            {
                decFileName = fileName.Substring(0, fileName.Length - 4);
            }
            else
            {
                decFileName = fileName + ".dec";
            }

            //raw bytes, as EncryptFile read them
            FileStream sw = new FileStream(decFileName, FileMode.Create, FileAccess.Write);
            try
            {
                // The decryptor strips the padding, so the output has the original byte length. A
                // wrong key usually fails here with a CryptographicException.
                cs.CopyTo(sw);
                sw.Flush();//buffer
                cs.Close();
            }
            finally
            {
                sw.Close();
                encFile.Close();
            }
        }



        //DES encryption & decryption(string)
        public static string EncryptString(string str, string key)
        {
            byte[] bytesBuff = Encoding.UTF8.GetBytes(str);

            //DES
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            byte[] tmpBytes = Encoding.UTF8.GetBytes(key);
            desProvider.Key = ResizeBytesArray(tmpBytes, desProvider.Key.Length);
            desProvider.IV = ResizeBytesArray(tmpBytes, desProvider.IV.Length);

            MemoryStream target = new MemoryStream();
            ICryptoTransform encryptor = desProvider.CreateEncryptor();
            CryptoStream cs = new CryptoStream(target, encryptor, CryptoStreamMode.Write);
            cs.Write(bytesBuff, 0, bytesBuff.Length);
            // FlushFinalBlock must come before ToArray, or the last padded block would be missing.
            cs.FlushFinalBlock();
            byte[] resultBytes = target.ToArray();
            cs.Close();
            target.Close();

            // "議事録" is 9 UTF-8 bytes, padded to 16, which gives 24 Base64 characters.
            return Convert.ToBase64String(resultBytes);
        }

        public static string DecryptString(string str, string key)
        {
            DESCryptoServiceProvider desProvider = new DESCryptoServiceProvider();
            byte[] tmpBytes = Encoding.UTF8.GetBytes(key);
            desProvider.Key = ResizeBytesArray(tmpBytes, desProvider.Key.Length);
            desProvider.IV = ResizeBytesArray(tmpBytes, desProvider.IV.Length);

            tmpBytes = Convert.FromBase64String(str);
            MemoryStream plainStream = new MemoryStream(tmpBytes);
            ICryptoTransform decryptor = desProvider.CreateDecryptor();
            CryptoStream cs = new CryptoStream(plainStream, decryptor, CryptoStreamMode.Read);
            StreamReader sr = new StreamReader(cs, Encoding.UTF8);
            string resultStr = sr.ReadToEnd();
            sr.Close();
            cs.Close();
            plainStream.Close();

            return resultStr;
        }





        public static void CreateKeys(out string publicKey, out string privateKey)
        {
            CspParameters csp = new CspParameters();
            csp.Flags = CspProviderFlags.UseMachineKeyStore;

            // A new provider makes a fresh 1024-bit pair by default. Its container goes to the
            // machine key store, not the user's profile.
            RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(csp);

            publicKey = rsaCsp.ToXmlString(false);
            privateKey = rsaCsp.ToXmlString(true);
        }

        public static string Encrypt(string str, string publicKey)
        {
            CspParameters csp = new CspParameters();
            csp.Flags = CspProviderFlags.UseMachineKeyStore;

            RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(csp);
            rsaCsp.FromXmlString(publicKey);

            byte[] buffBytes = Encoding.UTF8.GetBytes(str);

            // false selects PKCS#1 v1.5 padding. With a 1024-bit key this allows at most 117 input
            // bytes and gives 128 cipher bytes, which become 172 Base64 characters.
            byte[] destBytes = rsaCsp.Encrypt(buffBytes, false);

            return Convert.ToBase64String(destBytes);
        }

        public static string Decrypt(string str, string privateKey)
        {

            CspParameters csp = new CspParameters();
            csp.Flags = CspProviderFlags.UseMachineKeyStore;

            RSACryptoServiceProvider rsaCsp = new RSACryptoServiceProvider(csp);
            // Decrypting needs the XML made by ToXmlString(true). A public-only key makes Decrypt
            // throw.
            rsaCsp.FromXmlString(privateKey);

            byte[] buffBytes = Convert.FromBase64String(str);

            byte[] destBytes = rsaCsp.Decrypt(buffBytes, false);

            return Encoding.UTF8.GetString(destBytes);
        }

    }
}
