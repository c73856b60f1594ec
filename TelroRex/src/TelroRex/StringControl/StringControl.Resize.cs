using System;

namespace TelroRex.StringControl
{
    public partial class StringControl
    {
        // Fits the key text's bytes to the cipher's key or IV length: longer text is cut,
        // shorter text is repeated until the array is full.
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            byte[] newBytes = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < newSize; i++)
                    newBytes[i] = bytes[i % bytes.Length];
            }
            else
            {
                Array.Copy(bytes, newBytes, newSize);
            }
            return newBytes;
        }
    }
}
