using System;

namespace FenvoBex.DirectX
{
    // One DirectSound playback or capture device as Sound lists it: the driver guid that opens
    // it, its driver module and the name shown to the user.
    public class DeviceRec
    {
        public Guid id;
        public string module_name;
        public string description;
    }
}
