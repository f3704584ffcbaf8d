/*
 * Extracts the zip archive given as first argument into the directory given as second.
 */
using SoldaTo.Zip.BLL;
using System;
using System.Linq;

namespace SoldaTo.Zip
{
    class Program
    {
        static void Main(string[] args)
        {
            // Any other argument count exits without output or extraction.
            if (args.Count() == 2)
            {
                var zipPath = args[0];
                var extractPath = args[1];

                var zp = new BLL.Zip();
                zp.Unzip(zipPath, extractPath);
            }
        }
    }
}
