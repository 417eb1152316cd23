// Stand-in for the mapping runtime's root namespace (Esri.ArcGISRuntime): the environment, whose
// licence check refuses every key, and loading, which marks an object loaded.
using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime
{
    public enum LicenseStatus { Invalid = 0, Expired = 1, LoginRequired = 2, Valid = 3 }

    public enum LicenseLevel { Developer = 0, Lite = 1, Basic = 2, Standard = 3, Advanced = 4 }

    public sealed class LicenseResult
    {
        internal LicenseResult(LicenseStatus status) { LicenseStatus = status; }
        public LicenseStatus LicenseStatus { get; }
    }

    public static class ArcGISRuntimeEnvironment
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The stand-in accepts no licence key: every key is reported invalid.</summary>
        public static LicenseResult SetLicense(string licenseKey)
        {
            return new LicenseResult(LicenseStatus.Invalid);
        }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }

    public enum LoadStatus { Loaded = 0, Loading = 1, FailedToLoad = 2, NotLoaded = 3 }

    public interface ILoadable
    {
        LoadStatus LoadStatus { get; }
        Exception LoadError { get; }
        Task LoadAsync();
        event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
    }

    public sealed class LoadStatusEventArgs : EventArgs
    {
        internal LoadStatusEventArgs(LoadStatus status) { Status = status; }
        public LoadStatus Status { get; }
    }

    /// <summary>Base of the stand-in's loadable objects: loading marks them loaded.</summary>
    public abstract class LoadableBase : ILoadable, System.ComponentModel.INotifyPropertyChanged
    {
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;
        public Exception LoadError { get; protected set; }
        public event EventHandler<LoadStatusEventArgs> LoadStatusChanged;
        public event EventHandler Loaded;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public virtual async Task LoadAsync()
        {
            if (LoadStatus == LoadStatus.Loaded) return;
            SetStatus(LoadStatus.Loading);
            try
            {
                await OnLoadAsync();
                SetStatus(LoadStatus.Loaded);
                Loaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                LoadError = ex;
                SetStatus(LoadStatus.FailedToLoad);
                throw;
            }
        }

        public Task RetryLoadAsync() => LoadAsync();

        public void CancelLoad() { }

        protected virtual Task OnLoadAsync() => Task.FromResult(0);

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        private void SetStatus(LoadStatus status)
        {
            LoadStatus = status;
            LoadStatusChanged?.Invoke(this, new LoadStatusEventArgs(status));
            RaisePropertyChanged(nameof(LoadStatus));
        }
    }
}
