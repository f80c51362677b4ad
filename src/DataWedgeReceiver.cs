/*
 * Receives DataWedge scan broadcasts and passes the scanned text on through ScanDataReceived. It
 * also installs the DataWedge profile packaged with the app. For scans, OnReceive drops intents
 * without extras, and SingleScan raises the event with the value of the data-string extra. For the
 * profile, ImportProfile has CopyProfileToDW stream the packaged .db file into a temporary file in
 * the autoimport directory. CloseStreamsAndRenameFile then closes whichever streams were opened
 * and, unless an error cleared finalFile, moves the temp file over any existing profile.
 */
using System;
using Android.Content;
using Android.OS;
using MobilinxApp;

namespace MobilinxApp;

[BroadcastReceiver(Enabled = true,Exported = true)]
public class DataWedgeReceiver:BroadcastReceiver, IBarcodeScanner
{
    /// <summary>
    /// Action that MainActivity's intent filter accepts for scan broadcasts.
    /// </summary>
    public const string IntentAction = "barcodescanner.RECVR";
    private const string DwProfile = "dwprofile_com.zalvalia.dwmaui";
    /// <summary>
    /// Extra key whose value is taken as the scanned text; intents without it are ignored.
    /// </summary>
    private const string DwDataString = "com.motorolasolutions.emdk.datawedge.data_string";

    public event EventHandler<string>? ScanDataReceived;

    public override void OnReceive(Context? context,Intent? intent)
    {
        if( intent?.Extras == null )
            return;

        SingleScan(intent,intent.Extras);
    }

    private void SingleScan(Intent intent,Bundle extras)
    {
        if( !intent.HasExtra(DwDataString) )
            return;

        // Walks every extra key, but only the data-string key raises the event, so one broadcast
        // yields at most one event.
        foreach( var key in intent.Extras.KeySet() )
        {
            var value = extras.Get(key);
            if( key == DwDataString )
                ScanDataReceived?.Invoke(this,value.ToString());
        }
    }

    /// <summary>
    /// Copies the DataWedge profile bundled with the app to the
    /// /enterprise/device/settings/datawedge/autoimport directory.
    /// 
    /// DataWedge looks for imports
    /// in directory '/enterprise/device/settings/datawedge/autoimport/';
    /// and automatically loads the profile in that file the next time DataWedge starts.
    /// </summary>
    internal static void ImportProfile()
    {
        const string IMPORT_PROFILE_DIR = "/enterprise/device/settings/datawedge/autoimport/";
        const string TEMP_PROFILE_FILENAME = "dwprofile_com.zalvalia.dwmaui.tmp";
        const string PROFILE_FILENAME = "dwprofile_com.zalvalia.dwmaui.db";

        // Declared outside the try so the finally block can close and rename whatever
        // CopyProfileToDW assigned before failing, since out values set before an exception keep
        // their values.
        Stream? inputStream = null;
        System.IO.FileStream? fileOutputStream = null;
        FileInfo? outputFile = null, finalFile = null;
        try
        {
            // open the bundled db that is available as part of the APP
            inputStream = CopyProfileToDW(PROFILE_FILENAME,IMPORT_PROFILE_DIR,TEMP_PROFILE_FILENAME,out outputFile,out finalFile,out fileOutputStream);
        } catch( Exception ex )
        {
            global::Android.Util.Log.Debug("DataWedgeProfileImport",ex.ToString());
            // a partial copy must not replace the profile
            finalFile = null;
        } finally
        {
            CloseStreamsAndRenameFile(fileOutputStream,inputStream,outputFile,finalFile);
        }
    }

    /// <summary>
    /// Copies a XML Profile to the DW Directory
    /// </summary>
    private static Stream CopyProfileToDW(
        string finalFileName,
        string autoImportDir,
        string temporaryFileName,
        out FileInfo outputFile,
        out FileInfo finalFile,
        out System.IO.FileStream fileOutputStream)
    {
        // .Result blocks the calling thread until the packaged asset is open; if this throws, the
        // caller's variables all stay null.
        Stream inputStream = FileSystem.Current.OpenAppPackageFileAsync(finalFileName).Result;

        try
        {
            var directory = new DirectoryInfo(autoImportDir);
            if( !directory.Exists )
            {
                directory.Create();
            }
            // Data is written under a temporary name first, so the profile name only appears,
            // through the rename, after the copy has finished.
            outputFile = new FileInfo(Path.Combine(directory.FullName,temporaryFileName));
            finalFile = new FileInfo(Path.Combine(directory.FullName,finalFileName));
            fileOutputStream = new FileStream(outputFile.FullName,FileMode.Create,FileAccess.Write);

            byte[] buffer = new byte[1024];
            int length;
            // Read returns 0 at end of stream; each chunk of up to 1024 bytes is written with its
            // actual length, so the last partial buffer is not padded.
            while( (length = inputStream.Read(buffer,0,buffer.Length)) > 0 )
            {
                fileOutputStream.Write(buffer,0,length);
            }
            fileOutputStream.Flush();
        } catch
        {
            // Disposed here because the caller never receives this stream on failure; the output
            // stream is already in the caller's variable and is closed by its finally.
            inputStream.Dispose();
            throw;
        }
        // Returned still open so the caller's finally block disposes it.
        return inputStream;
    }

    /// <summary>
    /// Closes streams and renames the file (MOVE).
    /// </summary>
    private static void CloseStreamsAndRenameFile(
        FileStream? fileOutputStream,
        Stream? inputStream,
        FileInfo? outputFile,
        FileInfo? finalFile)
    {
        // closes the streams
        if( fileOutputStream != null )
        {
            fileOutputStream.Close();
        }

        inputStream?.Dispose();

        // renames the file.
        if( outputFile is null || finalFile is null )
            return;

        if( outputFile.Exists )
        {
            // FileInfo.MoveTo without overwrite throws if the target exists, so the old profile is
            // deleted first.
            if( finalFile.Exists )
            {
                finalFile.Delete();
            }
            // Grants read, write and execute to all users, not just the owner, before the file
            // takes its final name.
            FilePermissionHelper.setFilePermissions(outputFile.FullName,true,true,true);
            outputFile.MoveTo(finalFile.FullName);
        }
    }
}
