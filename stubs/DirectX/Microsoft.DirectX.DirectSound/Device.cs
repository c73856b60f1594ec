// Stand-in for Managed DirectX's DirectSound Device (playback) and Capture (recording device)
// on a machine without DirectSound: each opens one of the stand-in's listed devices by its
// driver guid (Guid.Empty or the DSDEVID default = the first one) and fails with
// DSERR_NODRIVER for any other guid.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public class Device : IDisposable
    {
        internal readonly DeviceInformation Info;
        internal bool CooperativeLevelSet;

        public Device() : this(Guid.Empty)
        {
        }

        public Device(Guid driverGuid)
        {
            Info = CaptureDevicesCollection.Find(DevicesCollection.All, driverGuid, Guid.Empty);
        }

        // DirectSound needs the window that owns the sound before any buffer may play.
        public void SetCooperativeLevel(Control owner, CooperativeLevel level)
        {
            if (owner == null)
                throw DSError.Fail(DSError.InvalidParam, "DSERR_INVALIDPARAM: SetCooperativeLevel needs the owner window.");
            CooperativeLevelSet = true;
        }

        public void Dispose()
        {
        }
    }

    public class Capture : IDisposable
    {
        internal readonly DeviceInformation Info;

        public Capture(Guid driverGuid)
        {
            Info = CaptureDevicesCollection.Find(CaptureDevicesCollection.All, driverGuid, DSoundHelper.DefaultCaptureDevice);
        }

        public void Dispose()
        {
        }
    }
}
