// Stand-in for the device platform behind the helper library: what a phone would show (opened
// file, browser, dialer) is reported here, and the file a person would pick and the file that
// stands in for the phone's keystore are named here.
using System;

namespace Xamarin.Essentials
{
    public static class StandIn
    {
        /// <summary>Raised synchronously for each platform action, e.g. "opened file /p/x.pdf",
        /// "opened browser https://...", "opened uri ...", "dialed 0601020304".</summary>
        public static event Action<string> Reported;

        /// <summary>Full path the next FilePicker.PickAsync returns (then cleared); null means the
        /// person cancels the pick.</summary>
        public static string NextPickedFile { get; set; }

        /// <summary>File that SecureStorage keeps its values in.</summary>
        public static string SecureStorageFile { get; set; }

        internal static void Report(string text) => Reported?.Invoke(text);
    }
}
