// Stand-in for the company's web portal: the SignalR hub the app reports to, and the
// LoginWithTag page its WebView opens.
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Logging.AddFilter("Microsoft.AspNetCore",LogLevel.Warning);
var app = builder.Build();

app.MapHub<MobileHub>("/ws/mobile");
app.MapGet("/Session/LoginWithTag",(string? device,string? tagId,string? appversion) => Results.Content(
    $"<html><body><p>Device: {WebUtility.HtmlEncode(device)}</p><p>Tag: {WebUtility.HtmlEncode(tagId)}</p>"
    + $"<p>App version: {WebUtility.HtmlEncode(appversion)}</p></body></html>","text/html"));

app.Run();

public class MobileHub:Hub
{
    public void Register(string device)
    {
        Context.Items["device"] = device;
        Console.WriteLine($"Portal: Register {device}");
    }

    public void SendEvent(string name,JsonElement data)
    {
        Console.WriteLine($"Portal: SendEvent {name} {data} from {Context.Items["device"]}");
    }
}
