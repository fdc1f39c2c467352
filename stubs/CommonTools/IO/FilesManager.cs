// Stand-in for the host common tool library's text compression (CommonTools.IO.FilesManager): a string is
// compressed to Base64 text of its GZip-compressed UTF-8 bytes, and back, exactly.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CommonTools.IO
{
    /// <summary>
    /// Compression of texts into XML-safe strings.
    /// </summary>
    public static class FilesManager
    {
        /// <summary>Base64 text of the GZip-compressed UTF-8 bytes of <paramref name="text"/>; null for null.</summary>
        public static string Compress(string text)
        {
            if (text == null)
            {
                return null;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(output, CompressionMode.Compress, true))
                {
                    zip.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>The text given to <see cref="Compress"/>; null for null. Blanks around the Base64 text are ignored.</summary>
        public static string Decompress(string compressedText)
        {
            if (compressedText == null)
            {
                return null;
            }

            byte[] bytes = Convert.FromBase64String(compressedText.Trim());
            using (MemoryStream input = new MemoryStream(bytes))
            using (GZipStream zip = new GZipStream(input, CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zip.CopyTo(output);
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }
    }
}
