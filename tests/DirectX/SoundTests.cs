/*
 * Covers Sound's playback and recording wrappers over DirectSound, as built from stubs/DirectX.
 * Each test gets its own temporary directory, Sound and owner control. Dispose releases them,
 * clears DIRECTSOUND_STUB_CAPTURE_WAV and deletes the directory. MakeWav writes 8000 Hz 16-bit
 * mono files, so 16000 data bytes last one second. The recording tests point the environment
 * variable at an input WAV that the capture device reads, then check the written file's header and
 * data with AssertRecorded. Failures come back as false, with the reason in m_last_error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using Xunit;
using FenvoBex.DirectX;

namespace Tests.DirectX
{
    // Sound on the DirectSound stand-in (stubs/DirectX): 8000 Hz 16-bit mono keeps WAVs small.
    public class SoundTests : IDisposable
    {
        /// <summary>
        /// A new GUID-named directory per instance, so tests never share files.
        /// </summary>
        private readonly string m_dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sound" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly Sound m_sound = new Sound();
        private readonly Control m_owner = new Control();

        public void Dispose()
        {
            m_sound.Dispose();
            m_owner.Dispose();
            // Environment variables apply to the whole process, so clearing this one keeps one
            // test's capture input away from the next.
            Environment.SetEnvironmentVariable("DIRECTSOUND_STUB_CAPTURE_WAV", null);
            Directory.Delete(m_dir, true);
        }

        // A 8000 Hz 16-bit mono WAV of the given samples bytes.
        private string MakeWav(string name, byte[] data)
        {
            string path = Path.Combine(m_dir, name);
            using (var w = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size is the file length minus 8: 44 header bytes plus the data, less 8,
                // gives 36 plus the data length.
                w.Write("RIFF".ToCharArray()); w.Write(36 + data.Length); w.Write("WAVEfmt ".ToCharArray());
                // The 16-byte fmt chunk: PCM (1), 1 channel, 8000 Hz, 16000 bytes per second (8000
                // × 2), block align 2, 16 bits per sample.
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(data.Length); w.Write(data);
            }
            return path;
        }

        private static byte[] Pattern(int length)
        {
            // The byte cast keeps the low 8 bits, so i=300 gives 2101 and then 53; the i/251 term
            // keeps the sequence from repeating every 256 bytes.
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7 + i / 251)).ToArray();
        }

        [Fact]
        public void DeviceListsCopyTheDirectSoundDevices()
        {
            // Both lists must match the DirectSound collections entry for entry; for playback only
            // index 1 is compared field by field.
            DeviceRec[] playing = m_sound.GetPlayingDevice();
            DeviceRec[] recording = m_sound.GetRecordingDevice();
            var outputs = new DevicesCollection();
            var inputs = new CaptureDevicesCollection();
            Assert.Equal(outputs.Count, playing.Length);
            Assert.Equal(inputs.Count, recording.Length);
            for (int i = 0; i < inputs.Count; i++)
            {
                Assert.Equal(inputs[i].DriverGuid, recording[i].id);
                Assert.Equal(inputs[i].ModuleName, recording[i].module_name);
                Assert.Equal(inputs[i].Description, recording[i].description);
            }
            Assert.Equal(outputs[1].DriverGuid, playing[1].id);
            Assert.Equal(outputs[1].Description, playing[1].description);
        }

        [Fact]
        public void PlayOnceKeepsVolumePanAndEndsFromTheSetPosition()
        {
            // 16000 zero bytes: one second of silence.
            string wav = MakeWav("once.wav", new byte[16000]);
            Assert.True(m_sound.Play(m_owner, wav, false), m_sound.m_last_error);
            Assert.True(m_sound.IsPlaying());
            Assert.Equal(16000, m_sound.GetPlayBufferSize());
            // Volume is in hundredths of a decibel, with 0 as full volume, and pan runs from left
            // to right; -1200 and 2500 must read back unchanged.
            Assert.True(m_sound.SetPlayVolume(-1200));
            Assert.True(m_sound.SetPlayPan(2500));
            Assert.Equal(-1200, m_sound.GetPlayVolume());
            Assert.Equal(2500, m_sound.GetPlayPan());
            // 0.1 s before the end of the 1 s file: playback stops well before the whole second.
            Assert.True(m_sound.SetPlayCurrentPosition(16000 - 1600));
            Thread.Sleep(400);
            Assert.False(m_sound.IsPlaying());
            // Once playback ends the buffer is gone: volume reads -10000, setting the pan fails
            // and the buffer size is 0.
            Assert.Equal(-10000, m_sound.GetPlayVolume());
            Assert.False(m_sound.SetPlayPan(0));
            Assert.Equal(0, m_sound.GetPlayBufferSize());
        }

        [Fact]
        public void PlayLoopingRunsPastTheEndUntilPlayStop()
        {
            // 3200 bytes last 0.2 s, so the sound can still be playing after 400 ms only because
            // it loops.
            string wav = MakeWav("loop.wav", new byte[3200]);
            Assert.True(m_sound.Play(m_owner, wav, true, m_sound.GetPlayingDevice()[2]), m_sound.m_last_error);
            Thread.Sleep(400);
            Assert.True(m_sound.IsPlaying());
            Assert.True(m_sound.PlayStop());
            Assert.False(m_sound.IsPlaying());
            // Nothing left to stop: the error is reported, not thrown.
            Assert.False(m_sound.PlayStop());
            Assert.NotNull(m_sound.m_last_error);
        }

        [Fact]
        public void PlayErrorsReturnFalseWithTheReason()
        {
            Assert.False(m_sound.Play(m_owner, Path.Combine(m_dir, "missing.wav"), false));
            Assert.Contains("missing.wav", m_sound.m_last_error);
            // A random GUID matches no device, so opening fails with DSERR_NODRIVER.
            Assert.False(m_sound.Play(m_owner, MakeWav("x.wav", new byte[800]), false, new DeviceRec { id = Guid.NewGuid() }));
            Assert.Contains("DSERR_NODRIVER", m_sound.m_last_error);
            Assert.True(m_sound.Play(m_owner, MakeWav("y.wav", new byte[16000]), false));
            // A volume above 0 is rejected with DSERR_INVALIDPARAM and the volume stays at 0.
            Assert.False(m_sound.SetPlayVolume(100));
            Assert.Contains("DSERR_INVALIDPARAM", m_sound.m_last_error);
            Assert.Equal(0, m_sound.GetPlayVolume());
        }

        // The recorded file is a PCM WAV in the set format whose sizes match its data, and the
        // data is the start of what the stand-in captured from its input WAV.
        private void AssertRecorded(string file, byte[] input)
        {
            byte[] wav = File.ReadAllBytes(file);
            // 44 is the header length MakeWav also writes.
            int dataBytes = wav.Length - 44;
            // 4000 bytes is a quarter second at 16000 bytes per second.
            Assert.True(dataBytes >= 4000, "only " + dataBytes + " bytes captured");
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
            Assert.Equal(dataBytes + 36, BitConverter.ToInt32(wav, 4));
            Assert.Equal("WAVEfmt ", System.Text.Encoding.ASCII.GetString(wav, 8, 8));
            // Offsets 20/22 are the format tag and channel count, 24/28 the sample and byte rates,
            // and 32/34 the block align and bits per sample.
            Assert.Equal(new short[] { 1, 1 }, new[] { BitConverter.ToInt16(wav, 20), BitConverter.ToInt16(wav, 22) });
            Assert.Equal(new[] { 8000, 16000 }, new[] { BitConverter.ToInt32(wav, 24), BitConverter.ToInt32(wav, 28) });
            Assert.Equal(new short[] { 2, 16 }, new[] { BitConverter.ToInt16(wav, 32), BitConverter.ToInt16(wav, 34) });
            Assert.Equal("data", System.Text.Encoding.ASCII.GetString(wav, 36, 4));
            Assert.Equal(dataBytes, BitConverter.ToInt32(wav, 40));
            // Whole sample frames: the stop reads the last part of a notification segment too.
            Assert.Equal(0, dataBytes % 2);
            Assert.Equal(input.Take(dataBytes).ToArray(), wav.Skip(44).ToArray());
        }

        [Fact]
        public void RecordFromTheDefaultDeviceWritesTheCapturedSamples()
        {
            byte[] input = Pattern(32000);
            Environment.SetEnvironmentVariable("DIRECTSOUND_STUB_CAPTURE_WAV", MakeWav("mic.wav", input));
            string file = Path.Combine(m_dir, "00000001.wav");
            m_sound.SetRecordFormat(1, 8000, 16);
            Assert.True(m_sound.Record(file), m_sound.m_last_error);
            Assert.True(m_sound.IsRecording());
            // About 700 ms is roughly 11200 bytes of capture, well above the 4000-byte minimum.
            Thread.Sleep(700);
            Assert.True(m_sound.RecordStop(), m_sound.m_last_error);
            Assert.False(m_sound.IsRecording());
            AssertRecorded(file, input);
            // Disposing while recording finishes the file and closes it.
            file = Path.Combine(m_dir, "00000003.wav");
            Assert.True(m_sound.Record(file), m_sound.m_last_error);
            Thread.Sleep(700);
            m_sound.Dispose();
            // Opening with FileShare.None succeeds only if Dispose left no handle open on the
            // file.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None)) { }
            AssertRecorded(file, input);
        }

        [Fact]
        public void RecordFromAChosenDeviceWritesTheCapturedSamples()
        {
            // The 6000-byte input lasts 0.375 s, so about 11200 bytes of capture wraps past its
            // end once; the tripled input covers that.
            byte[] input = Pattern(6000);
            Environment.SetEnvironmentVariable("DIRECTSOUND_STUB_CAPTURE_WAV", MakeWav("line.wav", input));
            string file = Path.Combine(m_dir, "00000002.wav");
            m_sound.SetRecordFormat(1, 8000, 16);
            Assert.True(m_sound.Record(file, m_sound.GetRecordingDevice()[2]), m_sound.m_last_error);
            Thread.Sleep(700);
            Assert.True(m_sound.RecordStop(), m_sound.m_last_error);
            // The 6000-byte input repeats while the capture runs longer than it.
            AssertRecorded(file, input.Concat(input).Concat(input).ToArray());
        }

        [Fact]
        public void RecordErrorsReturnFalseAndLeaveRecordingOff()
        {
            // Stopping when nothing is recording returns false.
            Assert.False(m_sound.RecordStop());
            m_sound.SetRecordFormat(1, 8000, 16);
            Assert.False(m_sound.Record(Path.Combine(m_dir, "a.wav"), new DeviceRec { id = Guid.NewGuid() }));
            Assert.Contains("DSERR_NODRIVER", m_sound.m_last_error);
            Assert.False(m_sound.IsRecording());
        }
    }
}
