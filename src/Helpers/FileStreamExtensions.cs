/*
 * Copies one stream into another in 16 KB chunks, reading until Read returns zero and writing only
 * the bytes each read returned.
 */
using System.IO;

namespace JPK.Helpers
{
    public static class FileStreamExtensions
    {
        public static void CopyTo(this Stream input, Stream output)
        {
            byte[] buffer = new byte[16 * 1024]; // Fairly arbitrary size
            int bytesRead;

            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }
    }
}
