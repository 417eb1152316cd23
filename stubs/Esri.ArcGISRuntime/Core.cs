// Stand-in for the mapping runtime's root namespace (Esri.ArcGISRuntime): the environment, whose
// licence check refuses every key, and loading, which marks an object loaded.
using System;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime
{
    public enum LicenseStatus { Invalid = 0 }

    public sealed class LicenseResult
    {
        internal LicenseResult(LicenseStatus status) { LicenseStatus = status; }
        public LicenseStatus LicenseStatus { get; }
    }

    public static class ArcGISRuntimeEnvironment
    {
        /// <summary>The stand-in accepts no licence key: every key is reported invalid.</summary>
        public static LicenseResult SetLicense(string licenseKey)
        {
            return new LicenseResult(LicenseStatus.Invalid);
        }

        public static void Initialize()
        {
        }
    }

    public enum LoadStatus { Loaded = 0, Loading = 1, FailedToLoad = 2, NotLoaded = 3 }

    public interface ILoadable
    {
        LoadStatus LoadStatus { get; }
        Task LoadAsync();
    }

    /// <summary>Base of the stand-in's loadable objects: loading marks them loaded.</summary>
    public abstract class LoadableBase : ILoadable
    {
        public LoadStatus LoadStatus { get; private set; } = LoadStatus.NotLoaded;

        public virtual async Task LoadAsync()
        {
            if (LoadStatus == LoadStatus.Loaded) return;
            LoadStatus = LoadStatus.Loading;
            try
            {
                await OnLoadAsync();
                LoadStatus = LoadStatus.Loaded;
            }
            catch (Exception)
            {
                LoadStatus = LoadStatus.FailedToLoad;
                throw;
            }
        }

        protected virtual Task OnLoadAsync() => Task.FromResult(0);
    }
}
