using System.IO;
using System.Threading;

namespace Lantedor.IO
{
    /// <summary>
    /// Reads files that their writers replace atomically (write a temporary file, then rename it
    /// over the target), so a reader sees either the old or the new content, never a part.
    /// </summary>
    public static class AtomicFile
    {
        /// <summary>Attempts made while the file is being replaced.</summary>
        private const int Attempts = 10;

        /// <summary>Wait between attempts, in milliseconds.</summary>
        private const int RetryDelay = 100;

        /// <summary>
        /// Reads all the text of a file, sharing it with writers and retrying while a writer
        /// holds it exclusively or is renaming over it.
        /// </summary>
        /// <param name="path">The file.</param>
        /// <returns>The text (encoding detected from the byte order mark, else UTF-8).</returns>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        public static string ReadAllText(string path)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    using (var reader = new StreamReader(stream, detectEncodingFromByteOrderMarks: true))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (IOException e) when (attempt < Attempts && !(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
                {
                    Thread.Sleep(RetryDelay);
                }
            }
        }
    }
}
