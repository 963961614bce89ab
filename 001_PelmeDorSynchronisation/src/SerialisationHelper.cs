/*
 * Converts an object to gzip-compressed XML bytes with a caller-supplied XmlSerializer and back
 * again; both directions need a serializer for the same type.
 */
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;

namespace PelmeDor.Synchronisation
{
    /// <summary>
    /// Provides several methods for serialising/deserialising and compressing/decompressing data.
    /// </summary>
    internal class SerialisationHelper
    {
        public static byte[] SerialiseAsXmlAndCompress(object o, XmlSerializer xs)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so the memory stream survives disposing the gzip stream, which
                // must happen first to flush the final compressed block before ToArray.
                using (GZipStream zs = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    xs.Serialize(zs, o);
                }
                return ms.ToArray();
            }
        }

        public static object DecompressAndDeserialiseFromXml(byte[] data, XmlSerializer xs)
        {
            object o = null;
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (GZipStream zs = new GZipStream(ms, CompressionMode.Decompress, true))
                {
                    o = xs.Deserialize(zs);
                }
            }

            return o;
        }

    }
}
