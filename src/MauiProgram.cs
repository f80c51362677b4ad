/*
 * Builds the MAUI app. It registers fonts and singletons, wires barcode scans to the SignalR
 * service and adjusts the settings of each Android WebView.
 */
using Plugin.NFC;
using MobilinxApp;
using MobilinxApp.Settings;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Handlers;
using Android.Webkit;

namespace MobilinxApp;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder.UseMauiApp<App>().ConfigureFonts(fonts =>
        {
            fonts.AddFont("OpenSans-Regular.ttf","OpenSansRegular");
            fonts.AddFont("OpenSans-Semibold.ttf","OpenSansSemibold");
        });

        builder.Services.AddSingleton<DeviceSettings>();
        builder.Services.AddSingleton<MainPage>();

        // Resolves to the static receiver that MainActivity registers for broadcasts, so
        // subscribers here get the actual scans.
        builder.Services.AddSingleton<IBarcodeScanner>(_ => MainActivity.BroadcastReceiver);

        // Runs once, when SignalRService is first resolved. The connection start is
        // fire-and-forget and its errors are only logged, and SendBarcodeAsync drops scans that
        // arrive before the connection is up.
        builder.Services.AddSingleton<SignalRService>(provider =>
        {
            var settings = provider.GetRequiredService<DeviceSettings>();
            var scanner = provider.GetRequiredService<IBarcodeScanner>();
            var signalR = new SignalRService(settings);

            // Start verbinding
            Task.Run(async () =>
            {
                try
                {
                    await signalR.StartAsync();
                } catch( Exception ex )
                {
                    Console.WriteLine(ex);
                }
            });

            // Barcode event
            scanner.ScanDataReceived += async (_,data) =>
            {
                await signalR.SendBarcodeAsync(data);
            };

            return signalR;
        });


        CustomizeWebViewHandler();

        return builder.Build();
    }

    private static void CustomizeWebViewHandler()
    {
        // Wraps the existing WebChromeClient mapping: the original action runs first, then
        // JavaScript, content access and file access are switched on for each mapped WebView.
        WebViewHandler.Mapper.ModifyMapping("WebChromeClient",(handler,view,args) =>
        {
            args?.Invoke(handler,view);
            handler.PlatformView.Settings.JavaScriptEnabled = true;
            handler.PlatformView.Settings.AllowContentAccess = true;
            handler.PlatformView.Settings.AllowFileAccess = true;
        });
    }

}
