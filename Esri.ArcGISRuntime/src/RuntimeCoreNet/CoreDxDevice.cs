/*
 * Wraps a native DirectX device for a geo view and the separate DX state pointer that comes with
 * it. The constructor creates both through the interop library, stores the device pointer with
 * SetHandle and the state in DxStateHandle, and every later native call works on the state. Each
 * native call reports failure through an error-info pointer that goes to DxCheckError, which reads
 * and frees the native error and, by default, throws ArcGISDirectXException. Pause-completed and
 * surface lock/unlock callbacks are registered with native code through delegates held in fields,
 * while the managed target is held only weakly. DisposeCallbacks unregisters them, and handle
 * destruction releases the base handle before the DX state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using RuntimeCoreNet.GeneratedWrappers;

namespace RuntimeCoreNet
{
    internal class CoreDxDevice : CoreDevice
    {
        /// <summary>
        /// Every DllImport in this class resolves its entry point from this library.
        /// </summary>
        private const string UIInteropDll = "RuntimeCoreNet100_12.WPF.dll";
        /// <summary>
        /// DxCheckError calls this with the error text. The default handler throws, so any checked
        /// native failure surfaces as ArcGISDirectXException.
        /// </summary>
        private static Action<string> _dxErrorHandler = Esri.ArcGISRuntime.ArcGISDirectXException.HandleDxError;

        /// <summary>
        /// The delegates passed to native code are kept in fields so they stay reachable for as
        /// long as native code may call them. A delegate held only by a local could be collected
        /// while it is still registered.
        /// </summary>
        private PrivateCoreGeoView_LockSurfaceRequested _delegateToReceiveNativeCallForLockSurfaceRequestedCallback;
        private PrivateCoreGeoView_UnlockSurfaceRequested _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback;
        /// <summary>
        /// A weak reference keeps the native registration from holding the target alive. If the
        /// target is collected, the forwarding methods do nothing.
        /// </summary>
        private WeakReference<ICoreCallback_GeoView_LockSurface> _weakRefToInterfaceFromSetLockSurfaceRequestCallback;
        private PrivateCoreGeoView_PauseCompleted _delegateToReceiveNativeCallForPauseCompletedCallback;
        private WeakReference<ICoreCallback_GeoView_PauseCompleted> _weakRefToInterfaceFromPauseCompletedCallback;

        /// <summary>
        /// The native DX state, separate from the device handle. It stays zero if creation fails
        /// and is reset to zero after destruction.
        /// </summary>
        internal IntPtr DxStateHandle { get; private set; }

        #region Dx Extern Methods
        /// <summary>
        /// One call creates both outputs: the device pointer, which becomes this object's handle,
        /// and the DX state pointer.
        /// </summary>
        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxDevice_create")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxDevice_create(
      out IntPtr device,
      out IntPtr dx_state,
      IntPtr geoViewHandle,
      bool createWithDepthBuffer,
      bool forceSoftwareRendering,
      /* CoreErrorInfo** */out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxDevice_destroy")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxDevice_destroy(
      IntPtr dx_state,
      out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_pause")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_pause(
      /* CoreDxState* */IntPtr dx_state,
      CoreGraphicsHardwareResources resources,
      /*CoreErrorInfo**/ out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_setPauseCompletedCallback")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_setPauseCompletedCallback(
      /* CoreDxState* */IntPtr dx_state,
      PrivateCoreGeoView_PauseCompleted pauseCompleted,
      /*CoreErrorInfo**/ out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_checkDeviceState")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_checkDeviceState(
      IntPtr dx_state,
      /* Bool* */
      [MarshalAs(UnmanagedType.I1)]out bool isDeviceOk,
      /* CoreErrorInfo** */out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_getDxRenderingMode")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_getDxRenderingMode(
      IntPtr dx_state,
      out int dxRenderingMode,
      /* CoreErrorInfo** */out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_setSoftwarePixelBuffer")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_setSoftwarePixelBuffer(
      IntPtr dx_state,
      IntPtr pixel_buffer,
      /* CoreErrorInfo** */out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_getD3DSurface")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_getD3DSurface(
      IntPtr dx_state,
      out /* ID3DSurfaceInfo* */IntPtr outSurfaceInfo,
      /* CoreErrorInfo** */out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_setLockRequestedCallback")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_setLockRequestedCallback(
      /* CoreDxState* */IntPtr dx_state,
      PrivateCoreGeoView_LockSurfaceRequested lockRequested,
      /*CoreErrorInfo**/ out IntPtr outErrorInfo);

        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxState_setUnlockRequestedCallback")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxState_setUnlockRequestedCallback(
      /* CoreDxState* */IntPtr dx_state,
      PrivateCoreGeoView_UnlockSurfaceRequested unlockRequested,
      /*CoreErrorInfo**/ out IntPtr outErrorInfo);

        /// <summary>
        /// Copies out the error text and frees the native error object, so the same error pointer
        /// must not be passed here twice.
        /// </summary>
        [DllImport(UIInteropDll, EntryPoint = "CoreRT_DxErrorInfo_getInfoAndDestroy")]
        [SuppressUnmanagedCodeSecurity]
        private static extern void CoreRT_DxErrorInfo_getInfoAndDestroy(
      /* DxErrorInfo* */ IntPtr dx_error_info,
      /*CoreString**/ out CoreInteropString info);

        #endregion Dx Extern Methods

        #region Dx Implementation
        /// <summary>
        /// A zero handle means the native call succeeded and nothing happens. Otherwise the native
        /// error is read and destroyed even when throwOnFailure is false, so the non-throwing
        /// unregister paths still free it.
        /// </summary>
        internal static void DxCheckError(IntPtr errorInfoHandle, bool throwOnFailure = true)
        {
            if (errorInfoHandle != IntPtr.Zero)
            {
                CoreInteropString errorInteropString = new CoreInteropString();
                CoreRT_DxErrorInfo_getInfoAndDestroy(errorInfoHandle, out errorInteropString);
                errorInfoHandle = IntPtr.Zero;

                var errorMessage = Interop.ConvertString(errorInteropString);
                if (throwOnFailure)
                {
                    // A null converted message is replaced with fixed text, so the handler always
                    // receives a string.
                    _dxErrorHandler?.Invoke(errorMessage ?? "Unknown DirectX Error");
                }
            }
        }

        public CoreDxDevice(CoreGeoView coreGeoView, bool forceSoftwareRendering = false)
      : base(IntPtr.Zero)
        {
            IntPtr dxStateHandle;
            IntPtr coreDeviceHandle;
            IntPtr errorInfoHandle;
            // A CoreMapView gets false, and any other CoreGeoView type is created with a depth
            // buffer.
            var usingDepthBuffer = !(coreGeoView is CoreMapView);

            CoreRT_DxDevice_create(
          out coreDeviceHandle,
          out dxStateHandle,
          coreGeoView.Handle,
          usingDepthBuffer,
          forceSoftwareRendering,
          out errorInfoHandle);

            DxCheckError(errorInfoHandle);

            SetHandle(coreDeviceHandle);
            DxStateHandle = dxStateHandle;
        }

        protected override void PrivateDestroyHandle(
            out IntPtr errorInfoHandle)
        {
            base.PrivateDestroyHandle(out errorInfoHandle);

            // The native DX destroy is skipped when the state was never created or is already
            // released.
            if (DxStateHandle != IntPtr.Zero)
            {
                CoreRT_DxDevice_destroy(DxStateHandle, out errorInfoHandle);
            }

            // Zeroing the state makes a repeated destroy skip the native call.
            DxStateHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Passing null unregisters each native callback and clears its fields. Both setters return
        /// at once when IsDisposed is already true, so unregistration happens only if this runs
        /// before that.
        /// </summary>
        protected override void DisposeCallbacks()
        {
            base.DisposeCallbacks();
            SetPauseCompletedCallback(null);
            SetLockSurfaceCallbacks(null);
        }

        public void Pause(CoreGraphicsHardwareResources resources)
        {
            IntPtr errorInfoHandle;
            // The resources value is passed to native code unchanged. Completion is reported later
            // through the callback set by SetPauseCompletedCallback.
            CoreRT_DxState_pause(DxStateHandle, resources, out errorInfoHandle);
            DxCheckError(errorInfoHandle);
        }

        #region PauseCompleted Callback

        /// <summary>
        /// Any existing registration is removed natively first, with errors freed but not thrown,
        /// and then its fields are cleared. A null argument stops there, which is how
        /// DisposeCallbacks unregisters. Otherwise the weak reference and delegate fields are
        /// filled before the native registration, so the delegate is already held when native code
        /// receives it.
        /// </summary>
        public void SetPauseCompletedCallback(
      ICoreCallback_GeoView_PauseCompleted pauseCompleted)
        {
            if (IsDisposed)
            {
                return;
            }

            IntPtr errorInfoHandle;

            if (_weakRefToInterfaceFromPauseCompletedCallback != null)
            {
                CoreRT_DxState_setPauseCompletedCallback(
            DxStateHandle,
            null,
            out errorInfoHandle);
                DxCheckError(errorInfoHandle, false /*don't throw on failure*/);
                _weakRefToInterfaceFromPauseCompletedCallback = null;
                _delegateToReceiveNativeCallForPauseCompletedCallback = null;
            }

            if (pauseCompleted == null)
            {
                return;
            }

            _weakRefToInterfaceFromPauseCompletedCallback = (
          new System.WeakReference<
          ICoreCallback_GeoView_PauseCompleted>(
          pauseCompleted));
            _delegateToReceiveNativeCallForPauseCompletedCallback =
          OnPrivateCoreGeoView_PauseCompleted;

            CoreRT_DxState_setPauseCompletedCallback(
          DxStateHandle,
          _delegateToReceiveNativeCallForPauseCompletedCallback,
          out errorInfoHandle);
            DxCheckError(errorInfoHandle);
        }

        /// <summary>
        /// Runs when native code calls back, and forwards to the target only while the weak
        /// reference still resolves.
        /// </summary>
        private void OnPrivateCoreGeoView_PauseCompleted()
        {
            ICoreCallback_GeoView_PauseCompleted tempTarget;
            if (_weakRefToInterfaceFromPauseCompletedCallback != null &&
          _weakRefToInterfaceFromPauseCompletedCallback.TryGetTarget(
          out tempTarget))
            {
                tempTarget.PauseCompleted();
            }
        }

        #endregion

        /// <summary>
        /// The native call writes deviceIsOk. A reported error throws before the value is returned,
        /// so false here means native code reported the device as not OK without an error.
        /// </summary>
        public bool CheckDeviceState()
        {
            bool deviceIsOk = false;
            IntPtr errorInfoHandle;
            CoreRT_DxState_checkDeviceState(
            DxStateHandle,
            out deviceIsOk,
            out errorInfoHandle);

            DxCheckError(errorInfoHandle);
            return deviceIsOk;
        }

        /// <summary>
        /// A null device passes a zero state pointer to native code rather than throwing here. The
        /// integer is returned exactly as native code wrote it, with 0 as its initial value.
        /// </summary>
        internal static int GetDxRenderingMode(CoreDxDevice device)
        {
            int dxRenderingMode = 0;
            IntPtr errorInfoHandle;

            CoreRT_DxState_getDxRenderingMode(
                device?.DxStateHandle ?? IntPtr.Zero,
                out dxRenderingMode,
                out errorInfoHandle);

            DxCheckError(errorInfoHandle);
            return dxRenderingMode;
        }

        public void SetSoftwarePixelBuffer(IntPtr pixelBuffer)
        {
            IntPtr errorInfoHandle;
            // The buffer pointer is handed to native code as is. Its size and lifetime are the
            // caller's responsibility.
            CoreRT_DxState_setSoftwarePixelBuffer(DxStateHandle, pixelBuffer, out errorInfoHandle);
            DxCheckError(errorInfoHandle);
        }

        /// <summary>
        /// Returns the native surface-info pointer unchanged. Nothing in this class frees or wraps
        /// it.
        /// </summary>
        public IntPtr GetD3DSurfaceHandle()
        {
            IntPtr tempD3DSurface;
            IntPtr errorInfoHandle;
            CoreRT_DxState_getD3DSurface(
          DxStateHandle,
          out tempD3DSurface,
          out errorInfoHandle);

            DxCheckError(errorInfoHandle);
            return tempD3DSurface;
        }

        #region D3DSurface Callbacks

        /// <summary>
        /// A single target receives both lock and unlock requests, so both native registrations are
        /// removed and replaced together. Unregistration errors are freed without throwing. For a
        /// new target, a failure on the lock registration throws before the unlock registration is
        /// attempted.
        /// </summary>
        public void SetLockSurfaceCallbacks(
      ICoreCallback_GeoView_LockSurface lockSurfaceRequested)
        {
            if (IsDisposed)
            {
                return;
            }

            IntPtr errorInfoHandle;

            if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback != null)
            {
                CoreRT_DxState_setLockRequestedCallback(
            DxStateHandle,
            null,
            out errorInfoHandle);

                DxCheckError(errorInfoHandle, false /*don't throw on failure*/);

                CoreRT_DxState_setUnlockRequestedCallback(
            DxStateHandle,
            null,
            out errorInfoHandle);

                DxCheckError(errorInfoHandle, false /*don't throw on failure*/);

                _weakRefToInterfaceFromSetLockSurfaceRequestCallback = null;
                _delegateToReceiveNativeCallForLockSurfaceRequestedCallback = null;
                _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback = null;
            }

            if (lockSurfaceRequested == null)
            {
                return;
            }

            _weakRefToInterfaceFromSetLockSurfaceRequestCallback = (
          new System.WeakReference<ICoreCallback_GeoView_LockSurface>(
          lockSurfaceRequested));
            _delegateToReceiveNativeCallForLockSurfaceRequestedCallback =
          OnPrivateCoreGeoView_LockSurfaceRequested;
            _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback =
          OnPrivateCoreGeoView_UnlockSurfaceRequested;

            CoreRT_DxState_setLockRequestedCallback(
          DxStateHandle,
          _delegateToReceiveNativeCallForLockSurfaceRequestedCallback,
          out errorInfoHandle);
            DxCheckError(errorInfoHandle);

            CoreRT_DxState_setUnlockRequestedCallback(
          DxStateHandle,
          _delegateToReceiveNativeCallForUnlockSurfaceRequestedCallback,
          out errorInfoHandle);
            DxCheckError(errorInfoHandle);
        }

        /// <summary>
        /// Forwards the native wasResized flag unchanged to the target's lock handler.
        /// </summary>
        private void OnPrivateCoreGeoView_LockSurfaceRequested(bool wasResized)
        {
            ICoreCallback_GeoView_LockSurface tempTarget;
            if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback != null &&
          _weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(
          out tempTarget))
            {
                tempTarget.LockSurfaceRequested(wasResized);
            }
        }

        /// <summary>
        /// Uses the same weak target as the lock path, so a collected target silently drops unlock
        /// requests as well.
        /// </summary>
        private void OnPrivateCoreGeoView_UnlockSurfaceRequested(
      bool wasResized)
        {
            ICoreCallback_GeoView_LockSurface tempTarget;
            if (_weakRefToInterfaceFromSetLockSurfaceRequestCallback != null &&
          _weakRefToInterfaceFromSetLockSurfaceRequestCallback.TryGetTarget(
          out tempTarget))
            {
                tempTarget.UnlockSurfaceRequested(wasResized);
            }
        }
        #endregion
        #endregion Dx Implementation
    }
}
