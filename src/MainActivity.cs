/*
 * Main activity that sets up NFC, copies the DataWedge profile and registers the shared scan
 * receiver for DataWedge broadcasts. It then forwards resume and new-intent events to the NFC
 * plugin.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.Core.Content;
using Microsoft.Maui.Platform;
using MobilinxApp;
using Plugin.NFC;

namespace MobilinxApp;

[Activity(Theme = "@style/Maui.SplashTheme",MainLauncher = true,LaunchMode = LaunchMode.SingleTop,ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity:MauiAppCompatActivity
{
    /// <summary>
    /// Static so that the instance registered here is the same one MauiProgram hands out as
    /// IBarcodeScanner, which lets scan events reach its subscribers.
    /// </summary>
    public static readonly DataWedgeReceiver BroadcastReceiver = new DataWedgeReceiver();

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        CrossNFC.Init(this);
        DataWedgeReceiver.ImportProfile();
        SetupIntents();
    }

    private void SetupIntents()
    {
        IntentFilter? filter = new IntentFilter();
        filter.AddCategory(Intent.CategoryDefault);
        filter.AddAction(DataWedgeReceiver.IntentAction);
        // Result broadcasts also reach OnReceive, but they are ignored unless they carry the
        // data-string extra.
        filter.AddAction("com.symbol.datawedge.api.RESULT_ACTION");
        // Exported so that broadcasts sent by another app, such as DataWedge, can be delivered.
        ContextCompat.RegisterReceiver(this,BroadcastReceiver,filter,ContextCompat.ReceiverExported);
    }
    protected override void OnDestroy()
    {
        UnregisterReceiver(BroadcastReceiver);
        base.OnDestroy();
    }
    protected override void OnResume()
    {
        base.OnResume();
        CrossNFC.OnResume();
    }
    protected override void OnNewIntent(Intent intent)
    {
        base.OnNewIntent(intent);
        CrossNFC.OnNewIntent(intent);
    }
}
