using System;

namespace MobilinxApp.Settings;

public class DeviceSettings
{
    /// <summary>
    /// Url of the webserver
    /// </summary>
    public string Url { get; private set; }

    /// <summary>
    /// Unique device id
    /// </summary>
    public string Device { get; private set; }

    /// <summary>
    /// SignalR url
    /// </summary>
    public string SignalRUrl { get; private set; }

    public DeviceSettings()
    {
        Url = "https://portal.example";
        SignalRUrl = "https://portal.example/ws/mobile";
        Device = Guid.NewGuid().ToString("N");
    }
}
