// Stand-in for Managed DirectX's DirectSound device enumeration (DevicesCollection,
// CaptureDevicesCollection, DeviceInformation): the plain sound card of the stand-in, with two
// outputs and two inputs after DirectSound's usual "primary" entries (Guid.Empty).
using System;
using System.Collections;

namespace Microsoft.DirectX.DirectSound
{
    public struct DeviceInformation
    {
        internal DeviceInformation(Guid guid, string description, string module)
        {
            DriverGuid = guid;
            Description = description;
            ModuleName = module;
        }

        public Guid DriverGuid { get; private set; }
        public string Description { get; private set; }
        public string ModuleName { get; private set; }
    }

    public class DevicesCollection : IEnumerable
    {
        internal static readonly DeviceInformation[] All = {
            new DeviceInformation(Guid.Empty, "Primary Sound Driver", ""),
            new DeviceInformation(new Guid("5d9d5b50-3f4e-4a63-9a51-7e2a0c0a1001"), "Speakers (DirectSound stand-in)", "stubsnd.sys"),
            new DeviceInformation(new Guid("5d9d5b50-3f4e-4a63-9a51-7e2a0c0a1002"), "Headphones (DirectSound stand-in)", "stubsnd.sys"),
        };

        public int Count { get { return All.Length; } }
        public DeviceInformation this[int index] { get { return All[index]; } }
        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }
    }

    public class CaptureDevicesCollection : IEnumerable
    {
        internal static readonly DeviceInformation[] All = {
            new DeviceInformation(Guid.Empty, "Primary Sound Capture Driver", ""),
            new DeviceInformation(new Guid("5d9d5b50-3f4e-4a63-9a51-7e2a0c0a2001"), "Microphone (DirectSound stand-in)", "stubsnd.sys"),
            new DeviceInformation(new Guid("5d9d5b50-3f4e-4a63-9a51-7e2a0c0a2002"), "Line In (DirectSound stand-in)", "stubsnd.sys"),
        };

        public int Count { get { return All.Length; } }
        public DeviceInformation this[int index] { get { return All[index]; } }
        public IEnumerator GetEnumerator() { return All.GetEnumerator(); }

        // The listed device with this driver guid; Guid.Empty and defaultGuid (DSDEVID_Default...)
        // mean the default one. Any other guid names no driver.
        internal static DeviceInformation Find(DeviceInformation[] all, Guid guid, Guid defaultGuid)
        {
            foreach (DeviceInformation d in all)
                if (d.DriverGuid == guid)
                    return d;
            if (guid == defaultGuid)
                return all[0];
            throw DSError.Fail(DSError.NoDriver, "DSERR_NODRIVER: no sound driver with the guid " + guid + ".");
        }
    }
}
