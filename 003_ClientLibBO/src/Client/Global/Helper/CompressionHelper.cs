/*
 * Compress turns text into UTF-8 bytes, gzips them and encodes Base64; Decompress undoes these
 * steps in reverse order.
 */
using System.IO.Compression;
using System.Text;

namespace Client.Global.Helper;

/// <summary>
/// Text compressed with GZip and carried as Base64, and back.
/// </summary>
public static class CompressionHelper
{
    public static string Compress(string text)
    {
        using MemoryStream output = new();
        // The inner block disposes the gzip stream before ToArray, flushing its last block;
        // ToArray still works on the closed MemoryStream.
        using (GZipStream gzip = new(output, CompressionLevel.Optimal))
            gzip.Write(Encoding.UTF8.GetBytes(text));
        return Convert.ToBase64String(output.ToArray());
    }

    public static string Decompress(string compressedText)
    {
        using GZipStream gzip = new(new MemoryStream(Convert.FromBase64String(compressedText)), CompressionMode.Decompress);
        using StreamReader reader = new(gzip, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
