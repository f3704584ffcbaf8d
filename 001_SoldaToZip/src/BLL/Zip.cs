using System.IO.Compression;

namespace SoldaTo.Zip.BLL
{
    public class Zip
    {
        public void Unzip(string zipFile, string destinationDirectory)
        {
            // Update mode opens the archive read-write, so a read-only archive file cannot be
            // opened here.
            using (var zipArchive = System.IO.Compression.ZipFile.Open(zipFile, ZipArchiveMode.Update))      
                zipArchive.ExtractToDirectory(destinationDirectory);
        }
    }
}
