// Stand-in for the phone, tablet or desktop device: the platform services that a Xamarin.Forms
// platform would hand the app, with only what the app reaches.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public class StandInPlatformServices : IPlatformServices
    {
        readonly TextWriter output;

        public StandInPlatformServices(TextWriter output)
        {
            this.output = output;
        }

        public bool IsInvokeRequired => false;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public string RuntimePlatform => "StandInDevice";

        /// <summary>
        /// Runs the action at once on the calling thread, where a real platform queues it for the
        /// main thread.
        /// </summary>
        public void BeginInvokeOnMainThread(Action action) => action();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public void OpenUriAction(Uri uri) => output.WriteLine("OPEN " + uri);

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) =>
            new SizeRequest(new Size(0, 0));

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// The callback never runs here, unlike a real platform, which calls it each interval until
        /// it returns false.
        /// </summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) { }

        public void QuitApplication() { }

        public Ticker CreateTicker() => throw new NotSupportedException();

        public string GetHash(string input) => throw new NotSupportedException();

        public string GetMD5Hash(string input) => throw new NotSupportedException();

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
    }

    public class StandInResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
