/*
 * Sends one receipt image to the ABBYY Cloud OCR SDK and returns the recognition result as an
 * XmlDocument. Main opens a client from the shared credentials. ProcessReceipt uploads the file
 * with French receipt settings and loads the XML from the first result URL. Main then disposes the
 * static service provider before returning the document.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Abbyy.CloudSdk.V2.Client;
using Abbyy.CloudSdk.V2.Client.Models;
using Abbyy.CloudSdk.V2.Client.Models.Enums;
using Abbyy.CloudSdk.V2.Client.Models.RequestParams;
using Microsoft.Extensions.DependencyInjection;
using System.Xml;
using Xamarin.Essentials;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace APPSaisieFrais.Services
{
    public static class OcrEngine
    {
        

        private const string ApplicationId = "YOUR_APPLICATION_ID";
        private const string Password = "YOUR_PASSWORD";
        private const string ServiceUrl = "https://cloud-eu.ocrsdk.com";

        /// <summary>
        /// Built once and shared by every client that GetOcrClient creates.
        /// </summary>
        private static readonly AuthInfo AuthInfo = new AuthInfo
        {
            Host = ServiceUrl,

            // application ID
            ApplicationId = ApplicationId,

            // password 
            Password = Password
        };

        private static ServiceProvider _serviceProvider;

       


        public static async Task<XmlDocument> Main(string filePath)
        {
            using (var client = GetOcrClient())
            {
                var result = await ProcessReceipt(client, filePath);
                // Runs only after the result has been awaited; if ProcessReceipt throws, this call
                // is skipped and the using block disposes only the client.
                DisposeServices();
                return result;
            }
        }

        // create a new OCR client
        private static IOcrClient GetOcrClient()
        {
            return new OcrClient(AuthInfo);
        }

        /// <summary>
        /// Process receipts in an asynchronous function
        /// </summary>
        /// <param name="client"> client object</param>
        /// <param name="filePath">Path to the image file</param>
        /// <returns></returns>
        private static async Task<XmlDocument> ProcessReceipt(IOcrClient client, string filePath)
        {
            XmlDocument doc = new XmlDocument();

            var processingSettings = new ReceiptProcessingParams
            {
                // We want to process a French receipt
                Countries = new[] { ReceiptRecognizingCountry.France },
                // Take photo as image source

                ImageSource = ImageSource.Photo
            };

            // Read the image from a file and start processing
            using (var fileStream = new FileStream(filePath, FileMode.Open))
            {
                // The file path is passed along with the stream, and the stream stays open until
                // the result XML has been loaded.
                var task = await client.ProcessReceiptAsync(processingSettings, fileStream, filePath);

                // First() throws if no result URL came back; DTD processing is prohibited, so a
                // document that declares a DTD makes the load throw instead of being expanded.
                using (var reader = XmlReader.Create(task.ResultUrls.First(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    doc.Load(reader);
                }

                return doc;
            }
        }

        private static void DisposeServices()
        {
            _serviceProvider?.Dispose();
        }
    }
}
