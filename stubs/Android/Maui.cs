// Stand-in for MAUI's Android layer: the application and activity base classes, and the
// Essentials answers that Android gives, which MAUI's net10.0 build only throws for (see README.md).
using System.Reflection;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
    public abstract class MauiApplication:Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle,JniHandleOwnership ownership) { }

        protected abstract MauiApp CreateMauiApp();

        public IServiceProvider Services { get; private set; } = null!;
        public IApplication Application { get; private set; } = null!;

        public override void OnCreate()
        {
            SetCurrent(typeof(AppInfo),new AndroidAppInfo());
            SetCurrent(typeof(FileSystem),new AndroidFileSystem());
            Services = CreateMauiApp().Services;
            Services.GetRequiredService<IMauiHandlersFactory>().GetCollection().AddHandler<Controls.WebView, WebViewPlatformHandler>();
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
        }

        // MAUI offers no public way to give Essentials their implementation.
        private static void SetCurrent(Type essential,object implementation) =>
            essential.GetMethod("SetCurrent",BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null,[implementation]);
    }

    public class MauiAppCompatActivity:Activity
    {
        private IWindow? window;

        // Creates the window from the application as MAUI does on Android, and gives the WebView its platform view.
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            var context = new MauiContext(IPlatformApplication.Current!.Services);
            window = IPlatformApplication.Current.Application.CreateWindow(new ActivationState(context));
            foreach( var webView in ((Controls.Window)window).Page!.GetVisualTreeDescendants().OfType<Controls.WebView>() )
                webView.ToHandler(context);
            window.Created();
        }

        protected override void OnResume()
        {
            window!.Resumed();
            window.Activated();
        }
    }

    class AndroidAppInfo:IAppInfo
    {
        /// <summary>
        /// Read from the assembly's informational version in this stub, unlike MAUI on Android,
        /// which reports the package's version name.
        /// </summary>
        public string VersionString => typeof(AndroidAppInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion;
        public string PackageName => throw new NotSupportedException();
        public string Name => throw new NotSupportedException();
        public Version Version => throw new NotSupportedException();
        public string BuildString => throw new NotSupportedException();
        public void ShowSettingsUI() => throw new NotSupportedException();
        /// <summary>
        /// Always Light in this stub, unlike MAUI on Android, which follows the system's dark or
        /// light mode.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => throw new NotSupportedException();
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    // The app's bundled Resources/Raw files, copied beside the built app.
    class AndroidFileSystem:IFileSystem
    {
        /// <summary>
        /// Opens the file from the app's build directory in this stub, where Android reads it from
        /// the APK's assets.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory,filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => throw new NotSupportedException();
        public string CacheDirectory => throw new NotSupportedException();
        public string AppDataDirectory => throw new NotSupportedException();
    }
}
