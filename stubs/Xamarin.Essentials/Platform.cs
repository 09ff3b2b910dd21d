// Stand-in for the helper library's launcher, browser, dialer and file picker: each action is
// reported through StandIn instead of handing it to a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>
        /// Any non-blank string counts as openable, while the library asks the platform whether
        /// some app can handle the uri.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(!string.IsNullOrWhiteSpace(uri));

        public static Task OpenAsync(string uri)
        {
            if (string.IsNullOrWhiteSpace(uri))
                throw new ArgumentNullException(nameof(uri));
            StandIn.Report("opened uri " + uri);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentNullException(nameof(request));
            if (!File.Exists(request.File.FullPath))
                throw new FileNotFoundException("File to open not found: " + request.File.FullPath, request.File.FullPath);
            StandIn.Report("opened file " + request.File.FullPath);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            StandIn.Report("opened browser " + uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            StandIn.Report("dialed " + number);
        }
    }

    public static class FilePicker
    {
        /// <summary>
        /// The options are ignored, so the title and file types neither show nor filter, unlike the
        /// library's picker; the path set in StandIn is returned once, and null when none was set.
        /// </summary>
        public static Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = StandIn.NextPickedFile;
            StandIn.NextPickedFile = null;
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
        }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }

        public FilePickerFileType FileTypes { get; set; }
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
        }
    }

    public struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string devicePlatform;

        DevicePlatform(string devicePlatform) => this.devicePlatform = devicePlatform;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => string.Equals(devicePlatform, other.devicePlatform, StringComparison.Ordinal);

        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

        public override int GetHashCode() => devicePlatform == null ? 0 : devicePlatform.GetHashCode();
    }
}
