/*
 * ZipString encodes text as UTF-8, GZip-compresses it and returns Base64, and UnZipString undoes
 * each step in reverse order, so the two round-trip any string.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

// Packs a string as GZip bytes in Base64 text, and back.
public static class CompressionUtility
{
	public static string ZipString(string str)
	{
		var bytes = Encoding.UTF8.GetBytes(str);

		using (var output = new MemoryStream())
		{
			// The GZip stream is disposed before ToArray because disposing flushes its last block
			// and footer into output.
			using (var gzip = new GZipStream(output, CompressionMode.Compress))
			{
				gzip.Write(bytes, 0, bytes.Length);
			}

			return Convert.ToBase64String(output.ToArray());
		}
	}

	public static string UnZipString(string zipped)
	{
		var bytes = Convert.FromBase64String(zipped);

		using (var input = new MemoryStream(bytes))
		using (var gzip = new GZipStream(input, CompressionMode.Decompress))
		using (var reader = new StreamReader(gzip, Encoding.UTF8))
		{
			return reader.ReadToEnd();
		}
	}
}
