// Stand-in for Managed DirectX's DirectSound Notify on a machine without DirectSound: keeps a
// capture buffer's notification positions and signals each one's event (the Win32 event
// handle given as EventNotifyHandle, e.g. an AutoResetEvent's Handle) when the stand-in's
// capture cursor passes its offset, or when the buffer stops for offset -1.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
    public class Notify : IDisposable
    {
        public const int OffsetStop = -1;

        readonly CaptureBuffer buffer;
        readonly object sync = new object();
        BufferPositionNotify[] positions = new BufferPositionNotify[0];
        readonly Dictionary<IntPtr, EventWaitHandle> events = new Dictionary<IntPtr, EventWaitHandle>();

        public Notify(CaptureBuffer captureBuffer)
        {
            if (captureBuffer == null)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: Notify needs a capture buffer.");
            buffer = captureBuffer;
            buffer.Notify = this;
        }

        public void SetNotificationPositions(BufferPositionNotify[] positionArray)
        {
            SetNotificationPositions(positionArray, positionArray == null ? 0 : positionArray.Length);
        }

        public void SetNotificationPositions(BufferPositionNotify[] positionArray, int numberOfElements)
        {
            if (buffer.Capturing)
                throw DSError.Fail(DSError.InvalidCall, "DSERR_INVALIDCALL: notification positions cannot change while the buffer captures.");
            if (numberOfElements < 0 || numberOfElements > (positionArray == null ? 0 : positionArray.Length))
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: " + numberOfElements + " positions asked for.");
            BufferPositionNotify[] kept = new BufferPositionNotify[numberOfElements];
            for (int i = 0; i < numberOfElements; i++)
            {
                BufferPositionNotify p = positionArray[i];
                if ((p.Offset != OffsetStop && (p.Offset < 0 || p.Offset >= buffer.BufferBytes)) || p.EventNotifyHandle == IntPtr.Zero)
                    throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: position " + i + " (offset " + p.Offset + ") is outside the buffer or has no event.");
                kept[i] = p;
            }
            lock (sync)
            {
                positions = kept;
                foreach (BufferPositionNotify p in kept)
                    if (!events.ContainsKey(p.EventNotifyHandle))
                        events[p.EventNotifyHandle] = Wrap(p.EventNotifyHandle);
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                foreach (EventWaitHandle e in events.Values)
                    e.Close();
                events.Clear();
                positions = new BufferPositionNotify[0];
            }
            if (buffer.Notify == this)
                buffer.Notify = null;
        }

        // The cursor wrote count bytes from ring offset start (wrapping at size).
        internal void SignalPassed(long start, long count, int size)
        {
            lock (sync)
            {
                foreach (BufferPositionNotify p in positions)
                    if (p.Offset != OffsetStop && (count >= size || (p.Offset - start + size) % size < count))
                        events[p.EventNotifyHandle].Set();
            }
        }

        internal void SignalStop()
        {
            lock (sync)
            {
                foreach (BufferPositionNotify p in positions)
                    if (p.Offset == OffsetStop)
                        events[p.EventNotifyHandle].Set();
            }
        }

        // An event object over the caller's handle that does not close it.
        static EventWaitHandle Wrap(IntPtr handle)
        {
            EventWaitHandle e = new EventWaitHandle(false, EventResetMode.AutoReset);
            SafeWaitHandle own = e.SafeWaitHandle;
            e.SafeWaitHandle = new SafeWaitHandle(handle, false);
            own.Dispose();
            return e;
        }
    }
}
