/*
 * Sets read, write and execute flags on a file for all users, not only the owner.
 */
namespace MobilinxApp;

public class FilePermissionHelper
{
    public static bool setFilePermissions(string filePath,bool readable,bool writable,bool executable)
    {
        var file = new Java.IO.File(filePath);
        bool result = true;

        if( file.Exists() )
        {
            // All three calls are attempted even if one fails; false means the file is missing or
            // any flag could not be set.
            if( !file.SetReadable(readable,false) )
            {
                result = false;
            }

            if( !file.SetWritable(writable,false) )
            {
                result = false;
            }

            if( !file.SetExecutable(executable,false) )
            {
                result = false;
            }
        } else
        {
            result = false;
        }
        return result;
    }
}
