/*
 * Builds a cheap identifier for a file from its length and a hash of one block taken from its
 * middle, so the whole file is never read. Files with equal length and an equal middle block get
 * the same id.
 */
using Ellemex.Recode.Utilities;
using System;
using System.IO;


namespace Ellemex.Recode.Helper
{
    public class FileIdHelper
    {
        private const long BlockSize = 4096;

        /// <summary>
        /// Builds an id from the file length and a hash of up to one block
        /// taken from the middle of the file.
        /// </summary>
        /// <param name="filePath">The file to identify</param>
        /// <returns>The id, or an empty string if the file could not be read</returns>
        public static string MakeUniqueFileId(string filePath)
        {
            string fileId = string.Empty;

            try
            {
                using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // For a 10000-byte file the offset is (10000 - 4096) / 2 = 2952 and the count
                    // below is 4096, so the id starts with "2710", the length in hex. A 1000-byte
                    // file gives a negative value here, which is clamped to 0, and its count is
                    // the whole 1000 bytes.
                    long offset = Math.Max(0, (stream.Length - BlockSize) / 2);
                    stream.Seek(offset, SeekOrigin.Begin);

                    // The count never exceeds 4096, so the cast to int cannot overflow.
                    int count = (int)Math.Min(stream.Length - offset, BlockSize);
                    // An empty file gives a count of 0 and so keeps the empty id, the same result
                    // as an unreadable file.
                    if (count > 0)
                    {
                        byte[] buffer = new byte[count];
                        stream.Read(buffer, 0, count);
                        fileId = string.Format("{0:X}", stream.Length) + Hash.MD5(buffer).ToString();
                    }
                }
            }
            catch (Exception)
            {
                // The id stays empty if the file can't be read
            }

            return fileId;
        }
    }
}
