// Stand-in for Managed DirectX's Microsoft.DirectX.dll on a machine without DirectX: only the
// base of the errors the DirectSound stand-in raises (the real DirectX errors derive from it and
// carry the HRESULT). FenvoBex's Sound.cs imports the namespace; callers read only Message.
using System;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        // The DirectX HRESULT of the failure, e.g. DSERR_INVALIDPARAM.
        public int ErrorCode { get; private set; }
    }
}
