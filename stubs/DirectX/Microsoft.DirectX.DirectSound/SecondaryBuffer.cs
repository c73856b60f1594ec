// Stand-in for Managed DirectX's DirectSound SecondaryBuffer on a machine without DirectSound:
// holds the samples of the WAV file it is made from and plays them in real time on a plain
// device without speakers. The play cursor moves with the clock at the file's byte rate; a
// non-looping buffer stops (cursor back to 0) when it reaches its end, a looping one wraps.
// Volume (-10000..0 hundredths of a dB), Pan (-10000..10000) and the cursor are kept.
using System;
using System.Diagnostics;

namespace Microsoft.DirectX.DirectSound
{
    public class SecondaryBuffer : IDisposable
    {
        readonly object sync = new object();
        readonly Device device;
        readonly byte[] samples;
        readonly WaveFormat format;
        readonly Stopwatch clock = new Stopwatch();
        int startPosition;
        int position;
        bool playing;
        bool looping;
        int volume;
        int pan;

        public SecondaryBuffer(string fileName, Device parent)
        {
            if (parent == null)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: the buffer needs a device.");
            device = parent;
            samples = WaveFile.Read(fileName, out format);
            if (samples.Length == 0)
                throw DSError.Fail(DSError.BadFormat, "DSERR_BADFORMAT: " + fileName + " holds no samples.");
        }

        public BufferCaps Caps { get { return new BufferCaps(samples.Length); } }

        public WaveFormat Format { get { return format; } }

        public BufferStatus Status
        {
            get { lock (sync) { Advance(); return new BufferStatus(playing, playing && looping); } }
        }

        public int Volume
        {
            get { return volume; }
            set
            {
                if (value < -10000 || value > 0)
                    throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: volume " + value + " is outside -10000..0.");
                volume = value;
            }
        }

        public int Pan
        {
            get { return pan; }
            set
            {
                if (value < -10000 || value > 10000)
                    throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: pan " + value + " is outside -10000..10000.");
                pan = value;
            }
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            if (!device.CooperativeLevelSet)
                throw DSError.Fail(DSError.PrioLevelNeeded, "DSERR_PRIOLEVELNEEDED: SetCooperativeLevel was not called on the device.");
            lock (sync)
            {
                Advance();
                looping = (flags & BufferPlayFlags.Looping) != 0;
                if (!playing)
                {
                    playing = true;
                    Restart(position);
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                Advance();
                playing = false;
                Restart(position);
            }
        }

        public void SetCurrentPosition(int newPosition)
        {
            if (newPosition < 0 || newPosition >= samples.Length)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: position " + newPosition + " is outside the buffer.");
            lock (sync)
            {
                Restart(newPosition - newPosition % format.BlockAlign);
            }
        }

        public void GetCurrentPosition(out int playPosition, out int writePosition)
        {
            lock (sync)
            {
                Advance();
                playPosition = writePosition = position;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void Restart(int from)
        {
            position = startPosition = from;
            clock.Reset();
            if (playing)
                clock.Start();
        }

        // Moves the cursor to where real-time playback has got to since the last (re)start.
        void Advance()
        {
            if (!playing)
                return;
            long played = (long)(clock.Elapsed.TotalSeconds * format.AverageBytesPerSecond);
            played -= played % format.BlockAlign;
            long at = startPosition + played;
            if (at >= samples.Length && !looping)
            {
                playing = false;
                clock.Reset();
                position = startPosition = 0;
                return;
            }
            position = (int)(at % samples.Length);
        }
    }
}
