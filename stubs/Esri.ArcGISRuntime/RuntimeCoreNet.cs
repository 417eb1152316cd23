// Stand-in for the mapping runtime's native core wrappers (RuntimeCoreNet): the handles, strings and
// callback types that CoreDxDevice builds on. The native renderer is not rebuilt; these only let the
// device binding compile, and no handle here points at a live native object.
using System;
using System.Runtime.InteropServices;

namespace RuntimeCoreNet
{
    /// <summary>
    /// Wraps native handles, strings and view callbacks for the device binding. Interop turns a
    /// pointer and a UTF-16 character count into a string, or null for a zero pointer.
    /// CoreHandle.Dispose acts only once, calling DisposeCallbacks before PrivateDestroyHandle,
    /// which by default only zeroes the handle.
    /// </summary>
    internal enum CoreGraphicsHardwareResources { Release = 0, Keep = 1 }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CoreInteropString
    {
        public IntPtr Data;
        public int Length;
    }

    internal static class Interop
    {
        internal static string ConvertString(CoreInteropString value)
        {
            if (value.Data == IntPtr.Zero) return null;
            return Marshal.PtrToStringUni(value.Data, value.Length);
        }
    }

    /// <summary>Owner of a native handle, released once.</summary>
    internal abstract class CoreHandle : IDisposable
    {
        protected CoreHandle(IntPtr handle) { Handle = handle; }

        internal IntPtr Handle { get; private set; }
        protected bool IsDisposed { get; private set; }

        protected void SetHandle(IntPtr handle) { Handle = handle; }

        protected virtual void PrivateDestroyHandle(out IntPtr errorInfoHandle)
        {
            errorInfoHandle = IntPtr.Zero;
            Handle = IntPtr.Zero;
        }

        protected virtual void DisposeCallbacks() { }

        public void Dispose()
        {
            if (IsDisposed) return;
            DisposeCallbacks();
            PrivateDestroyHandle(out _);
            IsDisposed = true;
        }
    }

    internal class CoreDevice : CoreHandle
    {
        internal CoreDevice(IntPtr handle) : base(handle) { }
    }

    internal class CoreGeoView : CoreHandle
    {
        internal CoreGeoView(IntPtr handle) : base(handle) { }
    }

    internal class CoreMapView : CoreGeoView
    {
        internal CoreMapView(IntPtr handle) : base(handle) { }
    }
}

namespace RuntimeCoreNet.GeneratedWrappers
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PrivateCoreGeoView_LockSurfaceRequested([MarshalAs(UnmanagedType.I1)] bool wasResized);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PrivateCoreGeoView_UnlockSurfaceRequested([MarshalAs(UnmanagedType.I1)] bool wasResized);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void PrivateCoreGeoView_PauseCompleted();

    internal interface ICoreCallback_GeoView_LockSurface
    {
        void LockSurfaceRequested(bool wasResized);
        void UnlockSurfaceRequested(bool wasResized);
    }

    internal interface ICoreCallback_GeoView_PauseCompleted
    {
        void PauseCompleted();
    }
}
