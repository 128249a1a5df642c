/*
 * File helpers that create the target folder before writing, with a streamed async copy for
 * downloads.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Dortatro.Utils
{
    public static class StreamUtils
    {
        /// <summary>Writes the stream to the file, creating its folder; a cancelled copy leaves no file.</summary>
        public static async Task SaveStreamToFile(string filename, Stream stream, CancellationToken token = default(CancellationToken))
        {
            // Creates any missing folders in the path; folders that already exist are left alone.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            try
            {
                using (var file = File.Create(filename))
                {
                    // Copies in 81920-byte chunks and checks the token between them.
                    await stream.CopyToAsync(file, 81920, token);
                }
            }
            catch (System.OperationCanceledException)
            {
                // The using block has already closed the file when this runs, so the partly
                // written file can be deleted; the cancellation then reaches the caller.
                File.Delete(filename);
                throw;
            }
        }

        /// <summary>
        /// Reads the whole file into memory at once.
        /// </summary>
        public static byte[] GetFileAsByteArray(string filename)
        {
            return File.ReadAllBytes(filename);
        }

        /// <summary>
        /// Creates the folder, then overwrites any existing file.
        /// </summary>
        public static void SaveByteArrayToFile(string filename, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            File.WriteAllBytes(filename, data);
        }
    }
}
