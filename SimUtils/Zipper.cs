using System.IO;
using System.IO.Compression;

namespace SimUtils
{
    public static class Zipper
    {
        /// <summary>
        /// Writes a standard ZIP at zipPath (replacing it) with each file stored under its own name.
        /// </summary>
        public static void MakeZipFile(string[] files, string zipPath)
        {
            if (File.Exists(zipPath))
            {
                File.Delete(zipPath);
            }
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    zip.CreateEntryFromFile(file, Path.GetFileName(file), CompressionLevel.Optimal);
                }
            }
        }
    }
}
