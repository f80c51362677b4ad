/*
 * Barcode scanner whose scan event nothing in this class ever raises.
 */
namespace MobilinxApp;
public class DummyBarcodeScanner : IBarcodeScanner
{
    public event EventHandler<string>? ScanDataReceived;
}
