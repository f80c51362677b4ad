/*
 * Declares DataWedge profile setup and a callback registration for scanned text.
 */
using System;

namespace MobilinxApp;

public interface IDataWedgeService
{
    void CreateOrConfigureProfile();
    void RegisterForScanData(Action<string> onScanReceived);
}
