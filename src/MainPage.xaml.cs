using MobilinxApp;
using MobilinxApp.Settings;
using Plugin.NFC;

namespace MobilinxApp
{
    public partial class MainPage:ContentPage
    {
        private readonly DeviceSettings settings;
        private readonly SignalRService signalR;
        /// <summary>
        /// Keeps the NFC handler from being added again when OnAppearing runs more than once.
        /// </summary>
        private bool tagHandlerAdded;

        public MainPage(DeviceSettings settings,SignalRService signalR)
        {
            this.settings = settings;
            this.signalR = signalR;
            InitializeComponent();
        }

        private async void myWebView_Navigating(object sender,WebNavigatingEventArgs e)
        {
            if( e.Url.StartsWith("maui://camera",StringComparison.OrdinalIgnoreCase) )
            {
                var parts = e.Url.Split('?');
                var target = parts[1];
                // Must be set before the first await, because the handler returns to its caller
                // there and the navigation would otherwise go ahead.
                e.Cancel = true;
                await TakePhotoAndSendToJsAsync(target);
            }
        }

        private async Task TakePhotoAndSendToJsAsync(string target)
        {
            try
            {
                if( !MediaPicker.Default.IsCaptureSupported )
                {
                    await DisplayAlert("Niet ondersteund","Camera capture wordt niet ondersteund op dit device.","OK");
                    return;
                }

                var status = await Permissions.RequestAsync<Permissions.Camera>();
                if( status != PermissionStatus.Granted )
                {
                    await DisplayAlert("Geen Rechten","Geen rechten om de camera te gebruiken","OK");
                    return;
                }

                var photo = await MediaPicker.Default.CapturePhotoAsync();
                if( photo == null )
                    return;

                await using var stream = await photo.OpenReadAsync();
                var image = Microsoft.Maui.Graphics.Platform.PlatformImage.FromStream(stream,Microsoft.Maui.Graphics.ImageFormat.Png);
                // Caps the longer side at 2500 pixels before the image is re-encoded as JPEG at
                // quality 0.9.
                using var thumb = image.Downsize(2500,true);

                var base64 = Convert.ToBase64String(await thumb.AsBytesAsync(Microsoft.Maui.Graphics.ImageFormat.Jpeg,0.9f)).Replace("\\","\\\\").Replace("'","\\'");
                // Backslashes are doubled before quotes are escaped, so a' becomes a\' inside the
                // single-quoted JS literal; in the reverse order the added backslash would be
                // doubled to \\' and end the string.
                var safeTarget = target.Replace("\\","\\\\").Replace("'","\\'");

                var js = $"window.onNativePhoto('{base64}','{safeTarget}');";

                await myWebView.EvaluateJavaScriptAsync(js);
            } catch( Exception ex )
            {
                await DisplayAlert("Fout",ex.Message,"OK");
            }
        }

        protected override void OnAppearing()
        {
            myWebView.Source = new Uri($"{settings.Url}/Session/LoginWithTag?device={settings.Device}&appversion={AppInfo.Current.VersionString}");

            Task.Run(async () =>
            {
                // Runs off the UI thread after a one-second delay; any NFC error is only written
                // to the console.
                await Task.Delay(1000);
                try
                {
                    if( CrossNFC.IsSupported )
                    {
                        if( !tagHandlerAdded )
                            CrossNFC.Current.OnMessageReceived += tagInfo =>
                            {
                                Console.WriteLine($"{tagInfo.SerialNumber}");
                                // Each tag read reloads the login page with the tag serial as
                                // tagId, alongside the device id and app version.
                                myWebView.Source = new Uri($"{settings.Url}/Session/LoginWithTag?tagId={tagInfo.SerialNumber}&device={settings.Device}&appversion={AppInfo.Current.VersionString}");

                            };
                        tagHandlerAdded = true;
                        CrossNFC.Current.StartListening();
                    }
                } catch( Exception ex )
                {
                    Console.WriteLine(ex);
                }
            });
        }

    }


}
