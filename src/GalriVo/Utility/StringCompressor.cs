/*
 * Gzips a string's UTF-8 bytes and Base64-encodes the result with a 4-byte length prefix.
 * DecompressString reverses that format.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GalriVo.Utility
{
    static class StringCompressor
    {
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            var memoryStream = new MemoryStream();
            // leaveOpen true keeps memoryStream usable after the GZipStream is disposed, which
            // flushes the compressed data into it.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            memoryStream.Read(compressedData, 0, compressedData.Length);

            var gZipBuffer = new byte[compressedData.Length + 4];
            System.Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            // The first four bytes hold the uncompressed UTF-8 byte count in BitConverter's
            // machine byte order. For example, 'hi' gives 2, written as 02 00 00 00 on
            // little-endian.
            System.Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        public static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using (var memoryStream = new MemoryStream())
            {
                // The length prefix sizes the output buffer, so the gzip data must expand to
                // exactly that many bytes.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                var buffer = new byte[dataLength];

                memoryStream.Position = 0;
                using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    // ReadExactly reads until the buffer is full and throws EndOfStreamException
                    // if the stream ends sooner.
                    gZipStream.ReadExactly(buffer, 0, buffer.Length);
                }

                return Encoding.UTF8.GetString(buffer);
            }
        }


    }
}
