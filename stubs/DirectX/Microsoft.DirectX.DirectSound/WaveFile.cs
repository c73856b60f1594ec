// Part of the DirectSound stand-in: reads a RIFF/WAVE file's PCM format and sample bytes, as
// DirectSound does when a buffer is made from a file.
using System.IO;
using System.Text;

namespace Microsoft.DirectX.DirectSound
{
    static class WaveFile
    {
        public static byte[] Read(string fileName, out WaveFormat format)
        {
            format = new WaveFormat();
            byte[] data = null;
            bool haveFormat = false;
            using (BinaryReader r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (r.BaseStream.Length < 12 || Tag(r) != "RIFF" || r.ReadInt32() < 4 || Tag(r) != "WAVE")
                    throw DSError.Fail(DSError.BadFormat, "DSERR_BADFORMAT: " + fileName + " is not a RIFF/WAVE file.");
                while (r.BaseStream.Length - r.BaseStream.Position >= 8 && (data == null || !haveFormat))
                {
                    string id = Tag(r);
                    int size = r.ReadInt32();
                    long next = r.BaseStream.Position + size + (size & 1);
                    if (id == "fmt " && size >= 16)
                    {
                        format.FormatTag = (WaveFormatTag)r.ReadInt16();
                        format.Channels = r.ReadInt16();
                        format.SamplesPerSecond = r.ReadInt32();
                        format.AverageBytesPerSecond = r.ReadInt32();
                        format.BlockAlign = r.ReadInt16();
                        format.BitsPerSample = r.ReadInt16();
                        haveFormat = true;
                    }
                    else if (id == "data")
                    {
                        data = r.ReadBytes(size);
                        if (data.Length != size)
                            throw DSError.Fail(DSError.BadFormat, "DSERR_BADFORMAT: " + fileName + " ends inside its data chunk.");
                    }
                    r.BaseStream.Position = next;
                }
            }
            if (!haveFormat || data == null)
                throw DSError.Fail(DSError.BadFormat, "DSERR_BADFORMAT: " + fileName + " has no fmt or data chunk.");
            DSError.CheckPcm(format);
            return data;
        }

        static string Tag(BinaryReader r)
        {
            return Encoding.ASCII.GetString(r.ReadBytes(4));
        }
    }
}
