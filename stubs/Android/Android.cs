// Stand-in for .NET for Android and AndroidX: the types and members that src/ calls,
// doing their work on this machine (see README.md).
using Android.Content;
using Android.OS;
using Microsoft.Maui.Handlers;

namespace Android.App
{
    public class ApplicationAttribute:Attribute { }

    public class ActivityAttribute:Attribute
    {
        public string? Theme;
        public bool MainLauncher;
        public Content.PM.LaunchMode LaunchMode;
        public Content.PM.ConfigChanges ConfigurationChanges;
    }

    public class Application:Context
    {
        public virtual void OnCreate() { }
    }

    public class Activity:Context
    {
        protected virtual void OnCreate(Bundle? savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnDestroy() { }

        // What Android calls to drive the activity's lifecycle.
        internal void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformResume() => OnResume();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }
}

namespace Android.Content
{
    public class Context
    {
        internal static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter)> Receivers = new();

        // Delivers the intent to each registered receiver whose filter matches it.
        public void SendBroadcast(Intent intent)
        {
            // Delivery here runs each matching receiver at once on the calling thread, unlike
            // Android, where SendBroadcast returns first and receivers run later on the main
            // thread.
            foreach( var (receiver, filter) in Receivers.ToArray() )
                if( filter.Actions.Contains(intent.Action) && intent.Categories.All(filter.Categories.Contains) )
                    receiver.OnReceive(this,intent);
        }

        /// <summary>
        /// A receiver that was never registered is silently ignored in this stub, unlike Android,
        /// which throws for it.
        /// </summary>
        public void UnregisterReceiver(BroadcastReceiver receiver) => Receivers.RemoveAll(r => r.Receiver == receiver);
    }

    public class Intent(string action)
    {
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public string Action { get; } = action;
        public List<string> Categories { get; } = new();
        public Bundle? Extras { get; private set; }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent PutExtra(string name,object value)
        {
            (Extras ??= new Bundle()).Put(name,value);
            return this;
        }

        public bool HasExtra(string name) => Extras?.KeySet().Contains(name) == true;
    }

    public class IntentFilter
    {
        public List<string> Actions { get; } = new();
        public List<string> Categories { get; } = new();

        public void AddAction(string action) => Actions.Add(action);
        public void AddCategory(string category) => Categories.Add(category);
    }

    public class BroadcastReceiverAttribute:Attribute
    {
        public bool Enabled;
        public bool Exported;
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context? context,Intent? intent);
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple, SingleTop }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000
    }
}

namespace Android.OS
{
    public class Bundle
    {
        private readonly Dictionary<string, object> values = new();

        public ICollection<string> KeySet() => values.Keys;
        public object? Get(string key) => values.GetValueOrDefault(key);
        public void Put(string key,object value) => values[key] = value;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard output in this stub instead of Android's logcat.
        /// </summary>
        public static void Debug(string tag,string msg) => Console.WriteLine($"D/{tag}: {msg}");
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public const int ReceiverExported = 2;

        public static void RegisterReceiver(Context context,BroadcastReceiver receiver,IntentFilter filter,int flags)
        {
            // The flags are ignored in this stub, unlike AndroidX, where they decide whether
            // broadcasts from other apps reach the receiver.
            Context.Receivers.Add((receiver, filter));
        }
    }
}

namespace Java.IO
{
    [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
    public class File(string path)
    {
        public bool Exists() => System.IO.File.Exists(path) || Directory.Exists(path);

        public bool SetReadable(bool readable,bool ownerOnly) => SetMode(UnixFileMode.UserRead,readable,ownerOnly);
        public bool SetWritable(bool writable,bool ownerOnly) => SetMode(UnixFileMode.UserWrite,writable,ownerOnly);
        public bool SetExecutable(bool executable,bool ownerOnly) => SetMode(UnixFileMode.UserExecute,executable,ownerOnly);

        // The owner's bit, and when not owner-only the group's and others' bits too.
        private bool SetMode(UnixFileMode owner,bool on,bool ownerOnly)
        {
            var bits = ownerOnly ? owner : owner | (UnixFileMode)((int)owner >> 3) | (UnixFileMode)((int)owner >> 6);
            try
            {
                var mode = System.IO.File.GetUnixFileMode(path);
                System.IO.File.SetUnixFileMode(path,on ? mode | bits : mode & ~bits);
                return true;
            } catch( IOException )
            {
                return false;
            }
        }
    }
}

namespace Android.Webkit
{
    public record WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
    }

    // The platform view of the WebView: loads each URL over HTTP and prints status and page.
    public class WebView:IWebViewDelegate
    {
        private static readonly HttpClient Http = new();

        public WebSettings Settings { get; } = new();

        // Asked before a navigation from the page; true cancels it.
        public Func<string, bool>? ShouldOverrideUrlLoading { get; set; }

        // A navigation as a link on the page makes it.
        public void Navigate(string url)
        {
            if( ShouldOverrideUrlLoading?.Invoke(url) == true )
                Console.WriteLine($"WebView: navigation to {url} cancelled");
            else
                LoadUrl(url);
        }

        /// <summary>
        /// Fetches the page with HttpClient and prints it, running no script and rendering nothing,
        /// unlike Android's WebView.
        /// </summary>
        public void LoadUrl(string? url) => Task.Run(async () =>
        {
            try
            {
                using var response = await Http.GetAsync(url);
                var html = await response.Content.ReadAsStringAsync();
                Console.WriteLine($"WebView {Settings}: {(int)response.StatusCode} {url}\n{html}");
            } catch( Exception ex )
            {
                Console.WriteLine($"WebView: {url}: {ex.Message}");
            }
        });

        public void LoadHtml(string? html,string? baseUrl) => Console.WriteLine($"WebView: {html}");
    }

    public static class PlatformViewExtensions
    {
        // MAUI types PlatformView as object on net10.0; on Android it is the WebView.
        extension(object platformView)
        {
            public WebSettings Settings => ((WebView)platformView).Settings;
        }
    }

    // MAUI's WebView handler with the WebView above as its platform view.
    public class WebViewPlatformHandler:WebViewHandler
    {
        static WebViewPlatformHandler()
        {
            Mapper.AppendToMapping(nameof(IWebView.Source),(handler,view) => view.Source?.Load((WebView)handler.PlatformView));
        }

        protected override object CreatePlatformView() => new WebView();

        protected override void ConnectHandler(object platformView)
        {
            ((WebView)platformView).ShouldOverrideUrlLoading = url => VirtualView.Navigating(WebNavigationEvent.NewPage,url);
        }
    }
}
