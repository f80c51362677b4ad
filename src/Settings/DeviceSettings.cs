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
        Url = Environment.GetEnvironmentVariable("PORTAL_URL") ?? "https://portal.example";
        SignalRUrl = $"{Url}/ws/mobile";
        // A new id is made on each construction; as a singleton it stays stable only for one
        // process run.
        Device = Guid.NewGuid().ToString("N");
    }
}
