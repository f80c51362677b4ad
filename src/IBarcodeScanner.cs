/*
 * Scan sources expose one event carrying scanned barcode text to subscribers.
 */
namespace MobilinxApp;

public interface IBarcodeScanner
{
    event EventHandler<string>? ScanDataReceived;
}
