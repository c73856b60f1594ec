/*
 * Plays sound files through DirectSound and records from a capture device into a PCM WAV file.
 * Play creates a device and a secondary buffer per call, and the volume, pan and position methods
 * act on that buffer only while it is playing. Recording needs SetRecordFormat first, then Record
 * writes a WAV header, builds a looping capture buffer split into notification segments and starts
 * it. A background thread, woken by those notifications, appends finished segments to the file.
 * RecordStop drains the rest, patches the header sizes and closes the file, and Dispose ends the
 * thread and releases everything.
 */
using System;
using System.Windows.Forms;
using System.IO;               // FileStream, BinaryWriter
using System.Threading;        // Thread, Monitor
using Microsoft.DirectX;
using Microsoft.DirectX.DirectSound;

namespace FenvoBex.DirectX
{
    // 사운드 플레이와 레코딩 클래스
    public class Sound : IDisposable
    {
        /// <summary>
        /// Segments per capture buffer; each segment is about 1/8 second of audio, so the ring
        /// holds roughly 512 seconds before it wraps.
        /// </summary>
        const int NumberRecordNotifications = 4096;
        /// <summary>
        /// Holds the message of the last exception caught by a public method; no shown code clears
        /// it on success.
        /// </summary>
        public string m_last_error;

        // 플레이용 버퍼
        private SecondaryBuffer PlayBuffer = null;
        private Device PlayDevice = null;

        // 레코딩용 버퍼
        private bool Recording = false;
        private CaptureBuffer RecordBuffer = null;
        private Capture RecordDevice = null;
        private Notify RecordNotify = null;
        /// <summary>
        /// Only the first NumberRecordNotifications entries are filled and registered.
        /// </summary>
        private BufferPositionNotify[] PositionNotify =
            new BufferPositionNotify[NumberRecordNotifications + 1];
        /// <summary>
        /// One event shared by every notification position, and also set by Dispose to wake the
        /// thread so it can exit.
        /// </summary>
        private AutoResetEvent NotificationEvent = null;
        private Thread NotifyThread = null;
        /// <summary>
        /// WaveFile and Writer are non-null only between CreateRIFF and a successful RecordStop or
        /// failed Record.
        /// </summary>
        private FileStream WaveFile = null;
        private BinaryWriter Writer = null;
        private WaveFormat InputFormat =new WaveFormat();
        /// <summary>
        /// Counts bytes of audio written to the data chunk, not samples; RecordStop uses it for the
        /// header sizes.
        /// </summary>
        private int SampleCount = 0;
        /// <summary>
        /// Start of the next unread data in the circular capture buffer, always kept below
        /// CaptureBufferSize.
        /// </summary>
        private int NextCaptureOffset = 0;
        /// <summary>
        /// Keeps WaitThread looping; set true when the thread starts and false only in Dispose.
        /// </summary>
        private bool Capturing = false;
        /// <summary>
        /// Bytes per notification segment, a multiple of BlockAlign.
        /// </summary>
        private int NotifySize = 0;
        private int CaptureBufferSize = 0;

        #region DirectX 핸드링 함수들

        // DirectSound 자원을 해제한다.
        public virtual void Dispose()
        {
            try
            {
                // The thread is ended first: clearing Capturing and setting the event lets its
                // loop make one last drain and exit, and Join waits for that before the buffers it
                // reads are released.
                if (NotifyThread != null)
                {
                    Capturing = false;
                    NotificationEvent.Set();
                    NotifyThread.Join();
                }
                // A recording still running is finished, so its file gets its sizes and is
                // closed; then the buffers, devices, notify object and event are released.
                if (Recording) RecordStop();
                // Closes a file still open, such as one left when RecordStop threw before reaching
                // its own close.
                if (Writer != null) Writer.Close();
                if (PlayBuffer != null) PlayBuffer.Dispose();
                if (PlayDevice != null) PlayDevice.Dispose();
                if (RecordNotify != null) RecordNotify.Dispose();
                if (RecordBuffer != null) RecordBuffer.Dispose();
                if (RecordDevice != null) RecordDevice.Dispose();
                if (NotificationEvent != null) NotificationEvent.Close();
            }
            catch
            {
            }
        }

        // 플레이 함수
        public bool Play(Control ptr,string name,bool loop)
        {
            bool ret = true;

            try
            {
                // Each Play call creates a new device and buffer, after stopping and releasing
                // those of the previous call.
                if (PlayBuffer != null) PlayStop();
                if (PlayDevice != null) PlayDevice.Dispose();
                // The parameterless constructor opens the default playback device.
                PlayDevice = new Device();
                // DirectSound needs the window of the given control to set the cooperative level;
                // Priority is required before the device can be used for playback.
                PlayDevice.SetCooperativeLevel(ptr, CooperativeLevel.Priority);
                // Loads the whole file named by name into a buffer on this device.
                PlayBuffer = new SecondaryBuffer(name, PlayDevice);
                // Looping repeats until PlayStop; Default plays once, after which Status.Playing
                // turns false and the getters and setters below stop working.
                if (loop == true)
                    PlayBuffer.Play(0, BufferPlayFlags.Looping);
                else
                    PlayBuffer.Play(0, BufferPlayFlags.Default);

            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }

            return ret;
        }

        // 플레이 함수
        public bool Play(Control ptr, string name, bool loop,DeviceRec device)
        {
            bool ret = true;

            try
            {
                // 장치 설정
                if (PlayBuffer != null) PlayStop();
                if (PlayDevice != null) PlayDevice.Dispose();
                // device.id is a DriverGuid as filled in by GetPlayingDevice.
                PlayDevice = new Device(device.id);

                // 초기화
                PlayDevice.SetCooperativeLevel(ptr, CooperativeLevel.Priority);
                PlayBuffer = new SecondaryBuffer(name, PlayDevice);
                if (loop == true)
                    PlayBuffer.Play(0, BufferPlayFlags.Looping);
                else
                    PlayBuffer.Play(0, BufferPlayFlags.Default);

            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }
            

            return ret;
        }

        // 플레이 중인 버퍼의 크기를 반환한다.
        public int GetPlayBufferSize()
        {
            int ret = 0;

            try
            {
                // Returns 0 both when nothing plays and on error; otherwise the size in bytes of
                // the whole loaded sound.
                if (IsPlaying() == false) return 0;
                ret = PlayBuffer.Caps.BufferBytes;
            }
            catch (Exception e)
            {
                ret = 0;
                m_last_error = e.Message;
            }

            return ret;
        }

        // 플레이 중인 버퍼의 현재 위치를 설정한다.
        public bool SetPlayCurrentPosition(int position)
        {
            bool ret = false;

            try
            {
                if (IsPlaying() == false) return false;
                // position is a byte offset into the loaded sound.
                PlayBuffer.SetCurrentPosition(position);
                ret = true;
            }
            catch(Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }

            return ret;
        }

        // 재생 중인 볼륨을 반환한다.
        public int GetPlayVolume()
        {
            int ret = 0;

            try
            {
                // Volume is in hundredths of a decibel from -10000 (silence) to 0; -10000 is also
                // returned when nothing plays or on error.
                if (IsPlaying() == false) return -10000;
                ret = PlayBuffer.Volume;
            }
            catch(Exception e)
            {
                m_last_error = e.Message;
                ret = -10000;
            }


            return ret;
        }

        // 볼륨을 조정한다.
        public bool SetPlayVolume(int volume)
        {
            bool ret = false;

            try
            {
                if (IsPlaying() == false) return false;
                PlayBuffer.Volume = volume;
                ret = true;
            }
            catch(Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }

            return ret;
        }

        // 재생 중인 Pan을 반환한다.
        public int GetPlayPan()
        {
            int ret = 0;

            try
            {
                // Pan runs from -10000 (full left) to 10000 (full right); -10000 is returned when
                // nothing plays or on error.
                if (IsPlaying() == false) return -10000;
                ret = PlayBuffer.Pan;
            }
            catch(Exception e)
            {
                m_last_error = e.Message;
                ret = -10000;
            }


            return ret;
        }

        // pan을 조정한다.
        public bool SetPlayPan(int pan)
        {
            bool ret = false;

            try
            {
                if (IsPlaying() == false) return false;
                PlayBuffer.Pan = pan;
                ret = true;
            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }


            return ret;
        }

        // 플레이 여부
        public bool IsPlaying()
        {
            // A finished non-looping sound counts as not playing even though its buffer still
            // exists.
            if(PlayBuffer==null) return false;
            return PlayBuffer.Status.Playing;
        }

        // 플레이를 멈춘다. 
        public bool PlayStop()
        {
            bool ret = true;

            try
            {
                // If no buffer exists the call throws, which is caught: the method returns false
                // and stores the message.
                PlayBuffer.Stop();
                // Releasing and dropping the buffer makes IsPlaying return false afterwards.
                PlayBuffer.Dispose();
                PlayBuffer = null;
            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }

            return ret;
        }

        // 캡쳐에 관련된 포맷을 설정한다.
        public void SetRecordFormat(short Channels,int SamplePerSecond,short BitsPerSample)
        {
            // Must be called before Record; Record derives BlockAlign and AverageBytesPerSecond
            // from these three values.
            InputFormat.Channels = Channels;
            InputFormat.SamplesPerSecond = SamplePerSecond;
            InputFormat.BitsPerSample = BitsPerSample;

        }
        // 레코딩을 시작한다.
        public bool Record(string name)
        {
            bool ret = true;

            // The format must be complete before CreateRIFF writes it to the header and before
            // CreateCaptureBuffer sizes the buffer from it.
            try
            {
                // 장치 초기화
                RecordDevice = new Capture(DSoundHelper.DefaultCaptureDevice);

                // 포맷을 설정한다.
                InputFormat.BlockAlign = (short)(InputFormat.Channels * (InputFormat.BitsPerSample / 8));
                // BlockAlign uses integer division by 8; e.g. 2 channels at 16 bits gives 4, and
                // 44100 Hz then gives 176400 bytes per second.
                InputFormat.AverageBytesPerSecond = InputFormat.SamplesPerSecond * InputFormat.BlockAlign;
                InputFormat.FormatTag = WaveFormatTag.Pcm;

                // RIFF를 만든다.
                CreateRIFF(name);

                // 버퍼를 만든다.
                CreateCaptureBuffer();

                // 레코딩을 시작한다.
                RecordBuffer.Start(true);

                // Set only after Start succeeds; RecordStop clears it and Dispose checks it.
                Recording = true;
            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
                // A file made before the failure is closed again.
                if (Writer != null && !Recording) { Writer.Close(); Writer = null; WaveFile = null; }
            }

            return ret;
        }

        // 특정 입력 장치로 레코딩
        // 레코딩을 시작한다.
        public bool Record(string name,DeviceRec device)
        {
            // Same steps as Record, but opens the capture device whose DriverGuid came from
            // GetRecordingDevice.
            bool ret = true;

            try
            {
                // 장치 초기화
                RecordDevice = new Capture(device.id);

                // 포맷을 설정한다.
                InputFormat.BlockAlign = (short)(InputFormat.Channels * (InputFormat.BitsPerSample / 8));
                InputFormat.AverageBytesPerSecond = InputFormat.SamplesPerSecond * InputFormat.BlockAlign;
                InputFormat.FormatTag = WaveFormatTag.Pcm;

                // RIFF를 만든다.
                CreateRIFF(name);

                // 버퍼를 만든다.
                CreateCaptureBuffer();

                // 레코딩을 시작한다.
                RecordBuffer.Start(true);

                Recording = true;
            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
                if (Writer != null && !Recording) { Writer.Close(); Writer = null; WaveFile = null; }
            }

            return ret;
        }

        // 레코딩 중인지 체크한다
        public bool IsRecording()
        { 
            return Recording;
        }

        // 레코딩을 종료한다.
        public bool RecordStop()
        {
            // Stopping the buffer first makes its Capturing flag false, so the final drain reads
            // the partial last segment down to whole blocks.
            bool ret = true;

            try
            {
                // 사용중인 버퍼를 닫는다.
                RecordBuffer.Stop();

                // 종료하기 전에 오디오 샘플을 가공하자.
                RecordCapturedData();

                // 닫기
                Writer.Seek(4, SeekOrigin.Begin);
                // The RIFF size at offset 4 is file length minus 8: a 44-byte header plus N data
                // bytes minus 8 gives N + 36, e.g. 176400 bytes of audio gives 176436.
                Writer.Write(SampleCount + 36);
                // Offset 40 holds the data chunk size, the byte count alone.
                Writer.Seek(40, SeekOrigin.Begin);
                Writer.Write(SampleCount);
                // Closing the writer also closes the underlying FileStream.
                Writer.Close();

                // 버퍼 초기화
                Writer = null;
                WaveFile = null;

                // If any step above throws, Recording stays true and Dispose will call this again.
                Recording = false;
            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                ret = false;
            }


            return ret;
        }


        // .wav file을 위해 리프트 파일을 만든다.
        public void CreateRIFF(string name)
        {
            // FileMode.Create overwrites an existing file of that name.
            WaveFile = new FileStream(name, FileMode.Create);
            Writer = new BinaryWriter(WaveFile);

            // 기본 배열
            char[] RIFF = { 'R', 'I', 'F', 'F' };
            char[] WAVE = { 'W', 'A', 'V', 'E' };
            char[] fmt = { 'f', 'm', 't', ' ' };
            char[] data = { 'd', 'a', 't', 'a' };

            // 기본 상수
            short formatTag = 1;        // 일반적으로 1
            int nFormatChunkLength = 0x10;  // 일반적으로 0x10,16바이트
            int nLength = 0;

            // 출력
            Writer.Write(RIFF);
            // Placeholder RIFF size at offset 4, patched by RecordStop.
            Writer.Write(nLength);
            Writer.Write(WAVE);
            Writer.Write(fmt);
            // Sixteen bytes follow: tag, channels, rate, byte rate, block align and bits, in that
            // order; Channels, BlockAlign and BitsPerSample are shorts, so each writes two bytes.
            Writer.Write(nFormatChunkLength);
            Writer.Write(formatTag);
            Writer.Write(InputFormat.Channels);
            Writer.Write(InputFormat.SamplesPerSecond);
            Writer.Write(InputFormat.AverageBytesPerSecond);
            Writer.Write(InputFormat.BlockAlign);
            Writer.Write(InputFormat.BitsPerSample);
            Writer.Write(data);
            // Placeholder data size at offset 40, closing a 44-byte header; each char[] is written
            // as four single bytes because the characters are ASCII in BinaryWriter's default
            // UTF-8.
            Writer.Write(0);
        }

        // 레코딩 버퍼를 구축한다.
        void CreateCaptureBuffer()
        {
            // 버퍼 설정
            CaptureBufferDescription descCaptureBuffer = new CaptureBufferDescription();

            // 기존 버퍼가 있다면 종료.
            if (null != RecordNotify)
            {
                // Notify object and capture buffer from an earlier recording are released before
                // new ones are made.
                RecordNotify.Dispose();
                RecordNotify = null;
            }

            // 캡쳐 버퍼를 종료한다.
            if (null != RecordBuffer)
            {
                RecordBuffer.Dispose();
                RecordBuffer = null;
            }

            // 버퍼 크기를 정한다.
            NotifySize = (1024 > (InputFormat.AverageBytesPerSecond / 8)) ? 1024 : (InputFormat.AverageBytesPerSecond / 8);
            // About 1/8 second, at least 1024 bytes, rounded down to whole blocks; e.g. 176400 / 8
            // = 22050, and 22050 % 4 = 2 gives 22048.
            NotifySize -= NotifySize % InputFormat.BlockAlign;
            // E.g. 22048 × 4096 = 90308608 bytes.
            CaptureBufferSize = NotifySize * NumberRecordNotifications;
            
            // 베퍼 정보
            descCaptureBuffer.BufferBytes = CaptureBufferSize;
            descCaptureBuffer.Format = InputFormat;

            // 만들기
            RecordBuffer = new CaptureBuffer(descCaptureBuffer, RecordDevice);
            // A new recording starts reading at the ring's start and counting file bytes from
            // zero.
            NextCaptureOffset = 0;

            // 쓴만큼 파일 포인트도 증가 시킨다.
            SampleCount = 0;

            // Notifications need the buffer to exist, so they are set up last.
            InitNotifications();
        }

        // Notification 함수
        private void InitNotifications()
        {
            // Called only after the capture buffer has been created.
            if (null == RecordBuffer)
                throw new NullReferenceException();

            // The thread and its event are made once per object and reused for later recordings;
            // only Dispose ends them.
            if (NotifyThread == null)
            {
                NotificationEvent = new AutoResetEvent(false);
                NotifyThread = new System.Threading.Thread(WaitThread);
                Capturing = true;
                NotifyThread.Start();
            }

            for(int i=0;i<NumberRecordNotifications;i++)
            {
                // Each position is the last byte of a segment; with NotifySize 22048 they are
                // 22047, 44095 and so on.
                PositionNotify[i].Offset = NotifySize * i + NotifySize - 1;
                PositionNotify[i].EventNotifyHandle = NotificationEvent.Handle;

            }
            RecordNotify = new Notify(RecordBuffer);
            // Every position signals the same event, so the thread cannot tell which segment
            // finished and instead computes what is ready.
            RecordNotify.SetNotificationPositions(PositionNotify, NumberRecordNotifications);

        }

        /// <summary>
        /// Each wake drains whatever is ready; several notifications arriving while it is busy
        /// merge into one wake of the AutoResetEvent, but the drain reads all whole segments
        /// available, so none are skipped.
        /// </summary>
        private void WaitThread()
        {
            while (Capturing)
            {
                // Blocks until a segment completes or Dispose sets the event.
                NotificationEvent.WaitOne(Timeout.Infinite, true);
                // After Dispose's wake-up this still runs once before the loop sees Capturing
                // false.
                RecordCapturedData();
            }
        }

        private void RecordCapturedData()
        {
            // Called both by WaitThread during recording and by RecordStop for the final drain.
            byte[] CaptureData = null;

            // The notify thread and RecordStop both call this: one at a time, or both write the same segment.
            Monitor.Enter(this);
            try
            {
                int ReadPos;
                int CapturePos;
                int LockSize;

                // Outputs the capture position, then the read position; bytes before the read
                // position are complete and safe to read.
                RecordBuffer.GetCurrentPosition(out CapturePos, out ReadPos);
                LockSize = ReadPos - NextCaptureOffset;

                // A read position behind the offset means the ring wrapped; e.g. size 1000, offset
                // 900, read position 100 gives -800 + 1000 = 200 bytes.
                if (LockSize < 0)
                    LockSize += CaptureBufferSize;

                // While capturing only whole segments are read; the remainder stays in the buffer
                // and is picked up by a later call. Once stopped, the rest is read too.
                LockSize -= (LockSize % (RecordBuffer.Capturing ? NotifySize : InputFormat.BlockAlign));

                // E.g. 50000 bytes ready with NotifySize 22048 reads 44096 while capturing, but
                // all 50000 after stop with BlockAlign 4.
                if (0 == LockSize)
                    return;

                CaptureData = (byte[])RecordBuffer.Read(NextCaptureOffset, typeof(byte), LockFlag.None, LockSize);
                Writer.Write(CaptureData, 0, CaptureData.Length);

                // SampleCount grows by bytes, matching the data chunk size RecordStop writes.
                SampleCount += CaptureData.Length;
                NextCaptureOffset += CaptureData.Length;
                // Wraps the offset back into the ring, e.g. 900 + 200 = 1100 becomes 100 with size
                // 1000.
                NextCaptureOffset %= CaptureBufferSize;
            }
            catch
            {
            }
            finally
            {
                // Released in finally so an exception or the early return above never leaves the
                // lock held.
                Monitor.Exit(this);
            }
        }

        #endregion

        #region 디바이스 관지함수

        // 현재 시스템의 캡쳐 디바이스를 가져온다.
        public DeviceRec[] GetRecordingDevice()
        {
            // Returns null both when no capture device exists and on error, never an empty array.
            DeviceRec[] adapter = null;
            int i = 0;

            try
            {
                // 디바이스 정보 가져오기.
                CaptureDevicesCollection devices_col = new CaptureDevicesCollection();
                
                // 디바이스가 하나도 없다면 
                if(devices_col.Count<=0)
                    return null;
                
                // 디바이스가 하나라도 있다면
                adapter = new DeviceRec[devices_col.Count];

                // 디바이스 수집
                for (i = 0; i < devices_col.Count; i++)
                {
                    // The DriverGuid stored as id is what Record(name, device) passes to Capture.
                    adapter[i] = new DeviceRec();
                    adapter[i].id = devices_col[i].DriverGuid;
                    adapter[i].module_name = devices_col[i].ModuleName;
                    adapter[i].description = devices_col[i].Description;
                }


            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                adapter = null;
            }


            return adapter;
        }

        // 현재 SoundPlayer 디바이스 수집
        public DeviceRec[] GetPlayingDevice()
        {
            DeviceRec[] adapter = null;
            int i = 0;

            try
            {
                // 디바이스 정보 가져오기.
                DevicesCollection devices_col = new DevicesCollection();

                // 디바이스가 하나도 없다면 
                if (devices_col.Count <= 0)
                    return null;

                // 디바이스가 하나라도 있다면
                adapter = new DeviceRec[devices_col.Count];

                // 디바이스 수집
                for (i = 0; i < devices_col.Count; i++)
                {
                    // The DriverGuid stored as id is what Play(ptr, name, loop, device) passes to
                    // Device.
                    adapter[i] = new DeviceRec();
                    adapter[i].id = devices_col[i].DriverGuid;
                    adapter[i].module_name = devices_col[i].ModuleName;
                    adapter[i].description = devices_col[i].Description;
                }


            }
            catch (Exception e)
            {
                m_last_error = e.Message;
                adapter = null;
            }


            return adapter;
        }
        #endregion
    }
}
