/*
 * Wraps a local file for upload, giving its name, a MIME type judged from its extension, and its
 * bytes.
 */
using System.IO;

namespace SimUtils
{
    /// <summary>
    /// A local file to upload; the constructor throws when the file does not exist.
    /// </summary>
    public class FileItem
    {
        private readonly FileInfo _file;

        public FileItem(string filePath)
        {
            _file = new FileInfo(filePath);
            // Existence is checked once here; GetContent reads later, so a file removed in between
            // fails there instead.
            if (!_file.Exists)
            {
                throw new FileNotFoundException("File to upload not found", filePath);
            }
        }

        public string GetFileName()
        {
            return _file.Name;
        }

        public string GetMimeType()
        {
            // Lower-casing makes .JPG and .jpg both image/jpeg; any extension not listed, or none,
            // gives application/octet-stream.
            switch (_file.Extension.ToLowerInvariant())
            {
                case ".gif": return "image/gif";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".bmp": return "image/bmp";
                default: return "application/octet-stream";
            }
        }

        public byte[] GetContent()
        {
            return File.ReadAllBytes(_file.FullName);
        }
    }
}
