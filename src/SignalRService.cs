/*
 * Keeps one SignalR hub connection to the portal. It identifies the device by sending Register
 * with the device id after a successful start and after each automatic reconnect. Barcodes go out
 * as a SendEvent call only while the connection is up.
 */
using Microsoft.AspNetCore.SignalR.Client;
using MobilinxApp.Settings;
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace MobilinxApp
{
    public class SignalRService
    {
        private readonly DeviceSettings settings;
        private readonly HubConnection _connection;

        public event Action<string>? OnMessageReceived;

        public SignalRService(DeviceSettings settings)
        {
            this.settings = settings;

            _connection = new HubConnectionBuilder()
                .WithUrl(settings.SignalRUrl)
                .WithAutomaticReconnect()
                .Build();
            // A reconnected hub connection gets a new connection id, so the device registers
            // again.
            _connection.Reconnected += _ => _connection.SendAsync("Register",settings.Device);
        }

        public async Task StartAsync()
        {
            await _connection.StartAsync();

            if( _connection.State == HubConnectionState.Connected )
                await _connection.SendAsync("Register",settings.Device);
        }
        public async Task StopAsync()
        {
            await _connection.StopAsync();
        }

        public async Task SendMessageAsync(string method,object? arg = null)
        {
            // A null argument uses the parameterless InvokeAsync, so the hub method is called with
            // no arguments rather than with a null one.
            if( arg != null )
                await _connection.InvokeAsync(method,arg);
            else
                await _connection.InvokeAsync(method);
        }

        public async Task SendBarcodeAsync(string barcode)
        {
            if( _connection.State == HubConnectionState.Connected )
                await _connection.InvokeAsync("SendEvent","barcode",new { barcode });
        }
    }
}
