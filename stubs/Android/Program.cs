// The device runner: does Android's part in starting the app, then delivers what the
// device would, one command a line: scan <data>, tag <serial>, open <url>.
using Android.Content;
using MobilinxApp;
using Plugin.NFC;

var activity = Device.Start();
while( Console.ReadLine() is { } line )
    Device.Run(activity,line);

public static class Device
{
    public static MainActivity Start()
    {
        new MainApplication(IntPtr.Zero,Android.Runtime.JniHandleOwnership.DoNotTransfer).OnCreate();
        var activity = new MainActivity();
        activity.PerformCreate(null);
        activity.PerformResume();
        return activity;
    }

    public static void Run(MainActivity activity,string line)
    {
        var parts = line.Split(' ',2);
        var argument = parts.Length > 1 ? parts[1] : "";
        try
        {
            switch( parts[0] )
            {
                case "scan":
                    activity.SendBroadcast(new Intent(DataWedgeReceiver.IntentAction).AddCategory(Intent.CategoryDefault)
                        .PutExtra("com.motorolasolutions.emdk.datawedge.data_string",argument));
                    break;
                case "tag":
                    activity.PerformNewIntent(new Intent(CrossNFC.ActionTagDiscovered).PutExtra(CrossNFC.ExtraId,Convert.FromHexString(argument)));
                    break;
                case "open":
                    WebView().Navigate(argument);
                    break;
                default:
                    Console.WriteLine("commands: scan <data>, tag <serial>, open <url>");
                    break;
            }
        } catch( Exception ex )
        {
            Console.WriteLine(ex.Message);
        }
    }

    public static Android.Webkit.WebView WebView() =>
        (Android.Webkit.WebView)Microsoft.Maui.Controls.Application.Current!.Windows[0].Page!.GetVisualTreeDescendants().OfType<WebView>().Single().Handler!.PlatformView!;
}
