// Stand-in for the helper library's file types (file handles given to the viewer or returned by
// the picker), backed by files on this machine.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public abstract class FileBase
    {
        string fileName;

        internal FileBase(string fullPath)
        {
            if (fullPath == null)
                throw new ArgumentNullException(nameof(fullPath));
            if (string.IsNullOrWhiteSpace(fullPath))
                throw new ArgumentException("The file path cannot be an empty string.", nameof(fullPath));
            // A path with no file name after its last separator is accepted here, while the
            // library's constructor also rejects it with an ArgumentException.
            FullPath = fullPath;
        }

        public string FullPath { get; internal set; }

        public string FileName
        {
            get => fileName ?? Path.GetFileName(FullPath);
            set => fileName = value;
        }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath)
        {
        }
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath)
        {
        }
    }

    public class OpenFileRequest
    {
        public OpenFileRequest()
        {
        }

        public ReadOnlyFile File { get; set; }
    }
}
