using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace UpdateVersion.Tests
{
    public class ZipUnzipFilesTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own random temp folder, removed in Dispose.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ZipUnzipFilesTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void PackedFolderUnpacksToTheSameFilesAndTheZipIsDeleted()
        {
            string pcm = Path.Combine(root, "in", "PCM");
            Directory.CreateDirectory(Path.Combine(pcm, "sub"));
            File.WriteAllText(Path.Combine(pcm, "PcmClient.exe"), "client");
            File.WriteAllText(Path.Combine(pcm, "sub", "data.txt"), "data");
            string zip = Path.Combine(root, "pcm.zip");
            string output = Path.Combine(root, "out");

            var zipUnzip = new ZipUnzipFiles();
            // The folder name is kept as the root entry, so files unpack under out\PCM, the layout
            // the updater expects.
            zipUnzip.ZipFiles(pcm, zip);
            // true deletes the zip after extraction, as the last assertion checks.
            zipUnzip.UnZipFiles(zip, output, true);

            Assert.Equal("client", File.ReadAllText(Path.Combine(output, "PCM", "PcmClient.exe")));
            Assert.Equal("data", File.ReadAllText(Path.Combine(output, "PCM", "sub", "data.txt")));
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void UnpackingSkipsThumbsIniAndEntriesOutsideTheFolderAndKeepsTheZip()
        {
            string zip = Path.Combine(root, "pcm.zip");
            using (var stream = new ZipOutputStream(File.Create(zip)))
            {
                // Thumbs.db, .ini entries and a path that climbs out of the output folder must all
                // be left unwritten.
                foreach (string name in new[] { "PCM/Thumbs.db", "PCM/setup.ini", "PCM/keep.txt", "../outside.txt" })
                {
                    stream.PutNextEntry(new ZipEntry(name));
                    // Each entry holds its own name, so a read shows which entry landed where.
                    byte[] content = System.Text.Encoding.ASCII.GetBytes(name);
                    stream.Write(content, 0, content.Length);
                }
            }
            string output = Path.Combine(root, "out");

            // false keeps the zip.
            new ZipUnzipFiles().UnZipFiles(zip, output, false);

            Assert.Equal("PCM/keep.txt", File.ReadAllText(Path.Combine(output, "PCM", "keep.txt")));
            Assert.False(File.Exists(Path.Combine(output, "PCM", "Thumbs.db")));
            Assert.False(File.Exists(Path.Combine(output, "PCM", "setup.ini")));
            Assert.False(File.Exists(Path.Combine(root, "outside.txt")));
            Assert.True(File.Exists(zip));
        }
    }
}
