/*
 * GZip-compresses a byte array, or decompresses one when decompress is true. All work happens in
 * memory and the result is a new array.
 */
using System.IO.Compression;

namespace Core;

public class Compress
{
    public static async Task<byte[]> GZip(byte[] data, bool decompress)
    {
        if (!decompress)
        {
            using var compressedStream = new MemoryStream();
            // leaveOpen true keeps compressedStream usable after the GZipStream is disposed.
            // Disposing it flushes the gzip footer, so ToArray must run after this block.
            await using (var gzip = new GZipStream(compressedStream, CompressionLevel.Optimal, true))
            {
                await gzip.WriteAsync(data);
            }
            return compressedStream.ToArray();
        }

        using var ms = new MemoryStream(data);
        ms.Position = 0;
        await using var decompressedStream = new GZipStream(ms, CompressionMode.Decompress);
        using var resultStream = new MemoryStream();
        // Input that isn't valid gzip makes this copy throw.
        await decompressedStream.CopyToAsync(resultStream);
        return resultStream.ToArray();
    }
}
