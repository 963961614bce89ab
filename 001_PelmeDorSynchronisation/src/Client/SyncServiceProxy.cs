using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace PelmeDor.Synchronisation.Client
{
    /// <summary>
    /// Talks to the synchronisation service: each request is wrapped with the device identifier
    /// in a SyncRequest, sent as gzipped XML in an HTTP POST to ServiceUrl, and the SyncResponse
    /// is read back the same way.
    /// </summary>
    public class SyncServiceProxy
    {
        private static readonly XmlSerializer requestSerializer = new XmlSerializer(typeof(SyncRequest));
        private static readonly XmlSerializer responseSerializer = new XmlSerializer(typeof(SyncResponse));

        public string ServiceUrl { get; set; }

        public string DeviceIdentifier { get; set; }

        public SyncUploadResponse UploadChanges(SyncUploadRequest request)
        {
            return Send(new SyncRequest { DeviceIdentifier = DeviceIdentifier, UploadRequest = request }).UploadResponse;
        }

        public SyncDownloadResponse DownloadChanges(SyncDownloadRequest request)
        {
            return Send(new SyncRequest { DeviceIdentifier = DeviceIdentifier, DownloadRequest = request }).DownloadResponse;
        }

        private SyncResponse Send(SyncRequest syncRequest)
        {
            byte[] body = SerialisationHelper.SerialiseAsXmlAndCompress(syncRequest, requestSerializer);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(ServiceUrl);
            webRequest.Method = "POST";
            webRequest.ContentType = "application/octet-stream";
            webRequest.ContentLength = body.Length;
            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(body, 0, body.Length);
            }

            using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
            using (Stream responseStream = webResponse.GetResponseStream())
            using (MemoryStream data = new MemoryStream())
            {
                responseStream.CopyTo(data);
                return (SyncResponse)SerialisationHelper.DecompressAndDeserialiseFromXml(data.ToArray(), responseSerializer);
            }
        }
    }
}
