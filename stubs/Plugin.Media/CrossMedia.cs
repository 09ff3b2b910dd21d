// Stand-in for the Plugin.Media camera library (not served by any registry here). There is no
// camera on this machine: the "photo" is a picture file that the person at the host names
// beforehand (NextPhotoPath); none named means the capture was cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; set; } = new FileCamera();
    }

    public class FileCamera : IMedia
    {
        /// <summary>Picture file taken by the next TakePhotoAsync; cleared once taken.</summary>
        public string NextPhotoPath { get; set; }

        public bool IsCameraAvailable { get; set; } = true;

        public bool IsTakePhotoSupported { get; set; } = true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            string source = NextPhotoPath;
            NextPhotoPath = null;
            if (string.IsNullOrEmpty(source))
                return Task.FromResult<MediaFile>(null);
            string folder = Path.Combine(Path.GetTempPath(), "SaisieFrais", "camera");
            Directory.CreateDirectory(folder);
            string photo = Path.Combine(folder, "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + Path.GetExtension(source));
            File.Copy(source, photo, true);
            return Task.FromResult(new MediaFile(photo));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize
    {
        Medium
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public PhotoSize PhotoSize { get; set; }
        public int CompressionQuality { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
