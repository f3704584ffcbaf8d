/*
 * Extracts a zip archive's entries into a destination directory, opening it read-only and closing
 * it when done.
 */
using System.IO.Compression;

namespace SoldaTo.Zip.BLL
{
    public class Zip
    {
        public void Unzip(string zipFile, string destinationDirectory)
        {
            using (var zipArchive = System.IO.Compression.ZipFile.Open(zipFile, ZipArchiveMode.Read))      
                zipArchive.ExtractToDirectory(destinationDirectory);
        }
    }
}
