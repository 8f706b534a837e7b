namespace Utilities
{
    using System.IO;
    using System.IO.Compression;

    public static class CompressionUtilities
    {
        /// <summary>
        /// GZip-compresses the bytes; the server reads the "objects" payloads in this form.
        /// </summary>
        public static byte[] Zipped(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new GZipStream(output, CompressionMode.Compress))
                {
                    zip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }
    }
}
