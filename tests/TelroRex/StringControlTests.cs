/*
 * Checks StringControl helpers: IP text to bytes, string and file encryption round trips with a
 * shared key, and an RSA key pair round trip.
 */
using System.IO;
using Xunit;
using TelroRex.StringControl;

namespace Tests.TelroRex
{
    public class StringControlTests
    {
        [Fact]
        public void IpTextBecomesFourBytes()
        {
            Assert.Equal(new byte[] { 192, 168, 0, 10 }, StringControl.GetAddressBytes("192.168.0.10"));
        }

        [Fact]
        public void DesStringRoundTripNeedsTheSameKey()
        {
            // Non-ASCII text checks that encoding survives the encrypt/decrypt cycle.
            string sealedText = StringControl.EncryptString("会議 meeting", "short");
            Assert.NotEqual("会議 meeting", sealedText);
            Assert.Equal("会議 meeting", StringControl.DecryptString(sealedText, "short"));
            // A different key must give different ciphertext for the same plaintext.
            Assert.NotEqual(sealedText, StringControl.EncryptString("会議 meeting", "a much longer key text"));
        }

        [Fact]
        public void DesFileRoundTripRestoresTheShiftJisTextAndBinaryBytes()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string file = Path.Combine(dir, "memo.txt");
            File.WriteAllText(file, "議事録 line", System.Text.Encoding.GetEncoding("sjis"));
            StringControl.EncryptFile(file, "key");
            File.Delete(file);
            // Decrypting the .enc file recreates the original file name, which is read back below.
            StringControl.DecryptFile(file + ".enc", "key");
            Assert.Equal("議事録 line", File.ReadAllText(file, System.Text.Encoding.GetEncoding("sjis")));

            string picture = Path.Combine(dir, "page.bin");
            byte[] bytes = new byte[256];
            // All 256 byte values ensure binary content is not altered by any text handling.
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)i;
            File.WriteAllBytes(picture, bytes);
            StringControl.EncryptFile(picture, "key");
            File.Delete(picture);
            StringControl.DecryptFile(picture + ".enc", "key");
            Assert.Equal(bytes, File.ReadAllBytes(picture));
        }

        [Fact]
        public void RsaKeyPairRoundTrip()
        {
            string publicKey, privateKey;
            StringControl.CreateKeys(out publicKey, out privateKey);
            // Encrypts with the public key string, and only the matching private key decrypts it.
            string sealedText = StringControl.Encrypt("secret", publicKey);
            Assert.Equal("secret", StringControl.Decrypt(sealedText, privateKey));
        }
    }
}
