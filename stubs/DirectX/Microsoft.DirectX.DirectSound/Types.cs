// Stand-in for Managed DirectX's Microsoft.DirectX.DirectSound.dll on a machine without
// DirectSound: the plain value types, flags and constants FenvoBex's Sound.cs uses, and the
// DirectSound error codes the stand-in raises.
using System;
using Microsoft.DirectX;

namespace Microsoft.DirectX.DirectSound
{
    public enum WaveFormatTag : short
    {
        Pcm = 1,
    }

    // WAVEFORMATEX of a PCM stream.
    public struct WaveFormat
    {
        public WaveFormatTag FormatTag;
        public short Channels;
        public int SamplesPerSecond;
        public int AverageBytesPerSecond;
        public short BlockAlign;
        public short BitsPerSample;
    }

    public enum CooperativeLevel
    {
        Normal = 1,
        Priority = 2,
        WritePrimary = 4,
    }

    [Flags]
    public enum BufferPlayFlags
    {
        Default = 0,
        Looping = 1,
    }

    [Flags]
    public enum LockFlag
    {
        None = 0,
        FromWriteCursor = 1,
        EntireBuffer = 2,
    }

    public struct BufferCaps
    {
        internal BufferCaps(int bufferBytes) { BufferBytes = bufferBytes; }
        public int BufferBytes { get; private set; }
    }

    public struct BufferStatus
    {
        internal BufferStatus(bool playing, bool looping) { Playing = playing; Looping = looping; }
        public bool Playing { get; private set; }
        public bool Looping { get; private set; }
    }

    // DSBPOSITIONNOTIFY: the event signalled when the buffer's cursor passes Offset
    // (Offset -1 = when the buffer stops).
    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public class CaptureBufferDescription
    {
        public int BufferBytes;
        public WaveFormat Format;
    }

    public static class DSoundHelper
    {
        // DSDEVID_DefaultCapture: whichever capture device the system uses by default.
        public static readonly Guid DefaultCaptureDevice = new Guid("def00001-9c6d-47ed-aaf1-4dda8f2b5c03");
    }

    // The DirectSound HRESULTs the stand-in fails with.
    static class DSError
    {
        public const int InvalidParam = unchecked((int)0x80070057);
        public const int InvalidCall = unchecked((int)0x88780032);
        public const int PrioLevelNeeded = unchecked((int)0x88780046);
        public const int BadFormat = unchecked((int)0x88780064);
        public const int NoDriver = unchecked((int)0x88780078);

        public static DirectXException Fail(int code, string message)
        {
            return new DirectXException(code, message);
        }

        // A PCM format DirectSound accepts: 1 or 2 channels of 8 or 16 bits, block align and
        // byte rate consistent with them.
        public static void CheckPcm(WaveFormat f)
        {
            if (f.FormatTag != WaveFormatTag.Pcm || f.Channels < 1 || f.Channels > 2
                || (f.BitsPerSample != 8 && f.BitsPerSample != 16) || f.SamplesPerSecond <= 0
                || f.BlockAlign != f.Channels * f.BitsPerSample / 8
                || f.AverageBytesPerSecond != f.SamplesPerSecond * f.BlockAlign)
                throw Fail(BadFormat, "DSERR_BADFORMAT: the wave format is not a PCM format the device supports.");
        }
    }
}
