/*
 * Checks SoldaTo.Compress.exe from outside. The test builds a small tree, zips it with
 * System.IO.Compression, runs the exe from the test's own output folder, and then judges it by its
 * exit code and by the files it leaves on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace SoldaTo.Tests
{
    public class CompressTests
    {
        static int RunCompress(params string[] args)
        {
            var process = new Process();
            process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoldaTo.Compress.exe");
            // Arguments are joined with single spaces and are not quoted, so every path passed
            // here must contain no spaces.
            process.StartInfo.Arguments = string.Join(" ", args);
            process.StartInfo.UseShellExecute = false;
            process.Start();
            process.WaitForExit();
            return process.ExitCode;
        }

        [Fact]
        public void ExtractsEveryEntryKeepingSubfolders_AndIgnoresAnyOtherArgumentCount()
        {
            string work = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Path.Combine(work, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "one");
            File.WriteAllText(Path.Combine(source, "b.txt"), "two");
            File.WriteAllText(Path.Combine(source, "sub", "c.txt"), "three");
            string archive = Path.Combine(work, "archive.zip");
            ZipFile.CreateFromDirectory(source, archive);
            string target = Path.Combine(work, "target");

            Assert.Equal(0, RunCompress(archive));
            // One argument and three arguments both exit with 0 yet extract nothing, which the
            // next assert checks because the target folder does not exist.
            Assert.Equal(0, RunCompress(archive, target, "extra"));
            Assert.False(Directory.Exists(target));

            Assert.Equal(0, RunCompress(archive, target));
            Assert.Equal("one", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(target, "b.txt")));
            Assert.Equal("three", File.ReadAllText(Path.Combine(target, "sub", "c.txt")));
            Directory.Delete(work, true);
        }
    }
}
