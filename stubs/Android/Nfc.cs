// Stand-in for Plugin.NFC and the device's NFC reader (see README.md): a tag arrives as an
// intent with its id, and reaches OnMessageReceived while listening.
using Android.App;
using Android.Content;

namespace Plugin.NFC
{
    public interface ITagInfo
    {
        string SerialNumber { get; }
    }

    public interface INFC
    {
        event Action<ITagInfo>? OnMessageReceived;
        void StartListening();
    }

    public static class CrossNFC
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraId = "android.nfc.extra.ID";

        private static NfcReader? reader;

        public static bool IsSupported => reader != null;
        public static INFC Current => reader ?? throw new InvalidOperationException("CrossNFC.Init was not called");

        public static void Init(Activity activity) => reader = new NfcReader();

        // The real plugin enables the reader's foreground dispatch here; this reader needs none.
        public static void OnResume() { }

        public static void OnNewIntent(Intent intent) => reader?.Read(intent);

        private class NfcReader:INFC
        {
            private bool listening;

            public event Action<ITagInfo>? OnMessageReceived;

            public void StartListening() => listening = true;

            public void Read(Intent intent)
            {
                if( listening && intent.Action == ActionTagDiscovered && intent.Extras?.Get(ExtraId) is byte[] id )
                    OnMessageReceived?.Invoke(new TagInfo(Convert.ToHexString(id)));
            }
        }

        private record TagInfo(string SerialNumber):ITagInfo;
    }
}
