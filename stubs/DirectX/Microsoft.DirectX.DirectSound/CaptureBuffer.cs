// Stand-in for Managed DirectX's DirectSound CaptureBuffer on a machine without DirectSound:
// a ring of BufferBytes that a plain input fills in real time at the format's byte rate. The
// input is the sample bytes of the WAV file named by the environment variable
// DIRECTSOUND_STUB_CAPTURE_WAV (taken as they are, repeated when they run out; give it a WAV in
// the capture format), or silence when that is not set. The capture and read cursors move
// with what has been written, and each Notify position's event is signalled as the cursor
// passes it (the positions at -1 when the buffer stops).
using System;
using System.Diagnostics;
using System.Threading;

namespace Microsoft.DirectX.DirectSound
{
    public class CaptureBuffer : IDisposable
    {
        public const string InputVariable = "DIRECTSOUND_STUB_CAPTURE_WAV";

        readonly object sync = new object();
        readonly byte[] ring;
        readonly WaveFormat format;
        byte[] input;
        long inputOffset;
        long captured;
        bool looping;
        Thread pump;
        volatile bool capturing;
        internal Notify Notify;

        public CaptureBuffer(CaptureBufferDescription description, Capture parent)
        {
            if (description == null || parent == null)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: the capture buffer needs a description and a device.");
            DSError.CheckPcm(description.Format);
            if (description.BufferBytes <= 0 || description.BufferBytes % description.Format.BlockAlign != 0)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: buffer size " + description.BufferBytes + " is not a positive number of sample frames.");
            format = description.Format;
            ring = new byte[description.BufferBytes];
        }

        public int BufferBytes { get { return ring.Length; } }

        public bool Capturing { get { return capturing; } }

        public void Start(bool looping)
        {
            lock (sync)
            {
                if (capturing)
                    return;
                if (input == null)
                    input = LoadInput();
                this.looping = looping;
                capturing = true;
                pump = new Thread(Pump) { IsBackground = true, Name = "DirectSound stand-in capture" };
                pump.Start();
            }
        }

        public void Stop()
        {
            Thread running;
            lock (sync)
            {
                capturing = false;
                running = pump;
                pump = null;
            }
            if (running == null)
                return;
            if (running != Thread.CurrentThread)
                running.Join();
            Notify notify = Notify;
            if (notify != null)
                notify.SignalStop();
        }

        public void GetCurrentPosition(out int capturePosition, out int readPosition)
        {
            lock (sync)
            {
                capturePosition = readPosition = (int)(captured % ring.Length);
            }
        }

        // The bytes from bufferStartingLocation on, wrapping at the ring's end; ranks[0] is how many.
        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            if (returnedDataType != typeof(byte) || ranks == null || ranks.Length != 1)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: the stand-in reads byte arrays of one rank.");
            int count = ranks[0];
            if (bufferStartingLocation < 0 || bufferStartingLocation >= ring.Length || count < 0 || count > ring.Length)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: read of " + count + " bytes at " + bufferStartingLocation + " is outside the buffer.");
            byte[] result = new byte[count];
            lock (sync)
            {
                int first = Math.Min(count, ring.Length - bufferStartingLocation);
                Buffer.BlockCopy(ring, bufferStartingLocation, result, 0, first);
                Buffer.BlockCopy(ring, 0, result, first, count - first);
            }
            return result;
        }

        public void Dispose()
        {
            Stop();
        }

        byte[] LoadInput()
        {
            string name = Environment.GetEnvironmentVariable(InputVariable);
            if (string.IsNullOrEmpty(name))
                return null;
            WaveFormat ignored;
            byte[] data = WaveFile.Read(name, out ignored);
            return data.Length == 0 ? null : data;
        }

        // Writes what the input has produced since Start into the ring every few milliseconds,
        // then signals the positions the cursor passed.
        void Pump()
        {
            Stopwatch clock = Stopwatch.StartNew();
            long from = captured;
            while (capturing)
            {
                Thread.Sleep(10);
                long target = from + (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
                target -= target % format.BlockAlign;
                long before, after;
                lock (sync)
                {
                    if (!capturing)
                        break;
                    if (!looping)
                        target = Math.Min(target, ring.Length);
                    before = captured;
                    for (; captured < target; captured++)
                        ring[captured % ring.Length] = NextInputByte();
                    after = captured;
                    if (!looping && captured == ring.Length)
                        capturing = false;
                }
                Notify notify = Notify;
                if (notify != null && after > before)
                    notify.SignalPassed(before % ring.Length, after - before, ring.Length);
            }
        }

        byte NextInputByte()
        {
            if (input == null)
                return format.BitsPerSample == 8 ? (byte)0x80 : (byte)0;
            byte b = input[inputOffset];
            inputOffset = (inputOffset + 1) % input.Length;
            return b;
        }
    }
}
