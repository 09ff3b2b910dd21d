// Stand-in for the cloud receipt OCR SDK (not served by any registry here). API surface; the
// recognition itself is in ReceiptReader.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Abbyy.CloudSdk.V2.Client.Models;
using Abbyy.CloudSdk.V2.Client.Models.RequestParams;

namespace Abbyy.CloudSdk.V2.Client
{
    public class AuthInfo
    {
        public string Host { get; set; }
        public string ApplicationId { get; set; }
        public string Password { get; set; }
    }

    public interface IOcrClient : IDisposable
    {
        Task<ReceiptTask> ProcessReceiptAsync(ReceiptProcessingParams parameters, Stream file, string fileName);
    }

    public class OcrClient : IOcrClient
    {
        /// <summary>
        /// The credentials are ignored here, while the cloud client authenticates with them.
        /// </summary>
        public OcrClient(AuthInfo authInfo)
        {
        }

        public async Task<ReceiptTask> ProcessReceiptAsync(ReceiptProcessingParams parameters, Stream file, string fileName)
        {
            if (file == null)
                throw new ArgumentNullException(nameof(file));
            var xmlPath = await ReceiptReader.ReadAsync(file, fileName).ConfigureAwait(false);
            var task = new ReceiptTask();
            // Here the result URL is a local file URI, not a download address on the cloud
            // service.
            task.ResultUrls.Add(new Uri(Path.GetFullPath(xmlPath)).AbsoluteUri);
            return task;
        }

        public void Dispose()
        {
        }
    }
}

namespace Abbyy.CloudSdk.V2.Client.Models
{
    public class ReceiptTask
    {
        public List<string> ResultUrls { get; set; } = new List<string>();
    }
}

namespace Abbyy.CloudSdk.V2.Client.Models.Enums
{
    public enum ReceiptRecognizingCountry
    {
        France
    }

    public enum ImageSource
    {
        Photo
    }
}

namespace Abbyy.CloudSdk.V2.Client.Models.RequestParams
{
    public class ReceiptProcessingParams
    {
        public Models.Enums.ReceiptRecognizingCountry[] Countries { get; set; }
        public Models.Enums.ImageSource ImageSource { get; set; }
    }
}
