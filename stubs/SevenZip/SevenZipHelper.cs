// Stands in for SevenZipHelper of the LZMA SDK's C# code (namespace SevenZip.Compression.LZMA):
// byte arrays to and from the LZMA-alone layout (5 property bytes, 8-byte little-endian length,
// compressed data). The SharpCompress package's LzmaStream does the coding.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

namespace SevenZip.Compression.LZMA
{
    public static class SevenZipHelper
    {
        public static byte[] Compress(byte[] inputBytes)
        {
            using (var output = new MemoryStream())
            {
                var compressed = new MemoryStream();
                byte[] properties;
                using (var encoder = new LzmaStream(new LzmaEncoderProperties(false, 1 << 23, 128), false, compressed))
                {
                    properties = encoder.Properties;
                    encoder.Write(inputBytes, 0, inputBytes.Length);
                }
                output.Write(properties, 0, properties.Length);
                output.Write(BitConverter.GetBytes((long)inputBytes.Length), 0, 8);
                var data = compressed.ToArray();
                output.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }

        public static byte[] Decompress(byte[] inputBytes)
        {
            var properties = new byte[5];
            Array.Copy(inputBytes, properties, 5);
            long outSize = BitConverter.ToInt64(inputBytes, 5);
            using (var input = new MemoryStream(inputBytes, 13, inputBytes.Length - 13))
            using (var decoder = new LzmaStream(properties, input, inputBytes.Length - 13, outSize))
            using (var output = new MemoryStream())
            {
                decoder.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
