using System.Net;
using System.Net.Sockets;
using Android.Content;
using Android.Webkit;
using MobilinxApp.Settings;
using Xunit;

namespace MobilinxApp.Tests;

// The portal stand-in and the app, started once as the README starts them; the console is what both print.
public sealed class AppFixture
{
    /// <summary>
    /// Deleted before the app starts, so the import test sees only a file written by this run.
    /// </summary>
    public const string ProfilePath = "/enterprise/device/settings/datawedge/autoimport/dwprofile_com.zalvalia.dwmaui.db";

    private readonly StringWriter output = new();
    private readonly TextWriter console;

    public string Url { get; }
    public string DeviceId { get; }
    public MainActivity Activity { get; }

    public AppFixture()
    {
        // Output reads the buffer under a lock on this wrapper, the object the synchronized writer
        // locks while writing.
        console = TextWriter.Synchronized(output);
        Console.SetOut(console);

        // Port 0 lets the OS pick a free port, and the listener is stopped so the portal can bind
        // it.
        var listener = new TcpListener(IPAddress.Loopback,0);
        listener.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        // Runs the portal's top-level program, which blocks in app.Run, on a background thread
        // that does not keep the test process alive.
        new Thread(() => typeof(MobileHub).Assembly.EntryPoint!.Invoke(null,[new[] { "--urls",Url }])) { IsBackground = true }.Start();
        WaitForOutput("Now listening on");

        if( File.Exists(ProfilePath) )
            File.Delete(ProfilePath);
        // Must be set before Device.Start, because the app is pointed at the portal through this
        // variable when it is built.
        Environment.SetEnvironmentVariable("PORTAL_URL",Url);
        Activity = Device.Start();
        DeviceId = IPlatformApplication.Current!.Services.GetRequiredService<DeviceSettings>().Device;
    }

    public string Output
    {
        get { lock( console ) return output.ToString(); }
    }

    public void WaitForOutput(string text) => WaitFor(() => Output.Contains(text));

    public static void WaitFor(Func<bool> done)
    {
        // Checks every 100 ms and throws on the 150th failed check, so it gives up after about 15
        // seconds.
        for( var tries = 0; !done(); tries++ )
        {
            if( tries == 150 )
                throw new TimeoutException();
            Thread.Sleep(100);
        }
    }
}

public class AppTests(AppFixture app):IClassFixture<AppFixture>
{
    /// <summary>
    /// Matches the WebView stub's status line; the query is empty or ends in "&amp;", so
    /// "tagId=04A224B2C35E80&amp;" gives "?tagId=04A224B2C35E80&amp;device=…&amp;appversion=…".
    /// </summary>
    private string LoginPage(string query) =>
        $"200 {app.Url}/Session/LoginWithTag?{query}device={app.DeviceId}&appversion={AppInfo.Current.VersionString}";

    [Fact]
    public void StartRegistersTheDeviceAndLoadsItsPortalPage()
    {
        app.WaitForOutput($"Portal: Register {app.DeviceId}");
        app.WaitForOutput(LoginPage("") + $"\n<html><body><p>Device: {app.DeviceId}</p>");
        // The stub AppInfo reads this from the assembly's informational version.
        Assert.Equal("1.0",AppInfo.Current.VersionString);

        // Without its portal the app still starts.
        Environment.SetEnvironmentVariable("PORTAL_URL",app.Url + "/offline");
        MauiProgram.CreateMauiApp().Services.GetRequiredService<MainPage>();
        // Restored because every test shares the process environment.
        Environment.SetEnvironmentVariable("PORTAL_URL",app.Url);
    }

    [Fact]
    public void WebViewAllowsJavaScriptContentAndFiles()
    {
        // Record equality compares all three flags at once.
        Assert.Equal(new WebSettings { JavaScriptEnabled = true,AllowContentAccess = true,AllowFileAccess = true },Device.WebView().Settings);
    }

    [Fact]
    public void ScansReachThePortalAndDataWedgeResultsAreIgnored()
    {
        // SendEvent prints the device that Register stored, so scans wait for registration.
        app.WaitForOutput($"Portal: Register {app.DeviceId}");
        Device.Run(app.Activity,"scan 4006381333931");
        app.Activity.SendBroadcast(new Intent("com.symbol.datawedge.api.RESULT_ACTION").PutExtra("com.symbol.datawedge.api.RESULT","SUCCESS"));
        Device.Run(app.Activity,"scan ABC-123");

        app.WaitForOutput($"Portal: SendEvent barcode {{\"barcode\":\"ABC-123\"}} from {app.DeviceId}");
        Assert.Contains($"Portal: SendEvent barcode {{\"barcode\":\"4006381333931\"}} from {app.DeviceId}",app.Output);
        // Two occurrences split the text into three pieces, so the DataWedge result broadcast sent
        // no event.
        Assert.Equal(2,app.Output.Split("Portal: SendEvent").Length - 1);
    }

    [Fact]
    public void ProfileIsImportedForAllAndAMissingFileIsRefused()
    {
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory,"dwprofile_com.zalvalia.dwmaui.db")),File.ReadAllBytes(AppFixture.ProfilePath));
        // Read, write and execute for owner, group and others.
        Assert.Equal((UnixFileMode)0b111_111_111,File.GetUnixFileMode(AppFixture.ProfilePath));
        Assert.False(File.Exists(Path.ChangeExtension(AppFixture.ProfilePath,".tmp")));
        Assert.False(FilePermissionHelper.setFilePermissions("/enterprise/missing.db",true,true,true));
    }

    [Fact]
    public void TagLogsInOnThePortal()
    {
        // The page listens for tags from a second after it appears.
        AppFixture.WaitFor(() =>
        {
            // Each try sends the tag again until the login page with that tagId is printed.
            Device.Run(app.Activity,"tag 04A224B2C35E80");
            return app.Output.Contains(LoginPage("tagId=04A224B2C35E80&"));
        });
    }

    [Fact]
    public async Task CameraRequestsAreCancelledAndOtherNavigationsGoAhead()
    {
        // Off the test's context: the capture that follows ends in an alert that nobody closes here.
        var navigating = Device.WebView().ShouldOverrideUrlLoading!;
        // True cancels the navigation, so the camera URL never loads.
        Assert.True(await Task.Run(() => navigating("maui://camera?photo1")));
        Assert.False(await Task.Run(() => navigating($"{app.Url}/Session/LoginWithTag?device=x&appversion=1")));
    }
}
