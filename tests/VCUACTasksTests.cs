/*
 * Runs VCUACTasks directly, through IVCUACTasks, against files, processes and registry keys. Each
 * test gets a fresh folder under the temporary path, which Dispose deletes with all its contents.
 * The zips are built with System.IO.Compression, and each entry's text is its own name, so an
 * extracted file shows which entry it came from. The tests cover overwriting on extraction,
 * selecting entries by extension, links, clearing folders without following links, process output,
 * file and folder tasks, and where the registry value lands for each code.
 */
using System;
using System.IO;
using System.IO.Compression;
using Microsoft.Win32;
using SelneRo.SupCom.VersionChooserGUI.UAC;
using Xunit;

namespace Tests
{
    public class VCUACTasksTests : IDisposable
    {
        private readonly IVCUACTasks tasks = new VCUACTasks();
        /// <summary>
        /// A new Guid per test class instance keeps tests that run at the same time out of each
        /// other's folders.
        /// </summary>
        private readonly String root = Path.Combine(Path.GetTempPath(), "vcuactasks-" + Guid.NewGuid().ToString("N"));

        public VCUACTasksTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            // Recursive delete removes everything a test created, including links and extracted
            // trees.
            Directory.Delete(root, true);
        }

        private String MakeZip(params String[] names)
        {
            // Each call gets its own name because several tests build two zips in the same root.
            String zip = Path.Combine(root, "test" + Guid.NewGuid().ToString("N") + ".zip");
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                foreach (String name in names)
                {
                    // Disposing the writer flushes the text into the entry before the next entry
                    // is created. Names keep their forward slashes as zip paths.
                    using (StreamWriter w = new StreamWriter(archive.CreateEntry(name).Open()))
                        w.Write("content of " + name);
                }
            }
            return zip;
        }

        [Fact]
        public void ExtractZipToExtractsEveryEntryAndOverwrites()
        {
            String zip = MakeZip("a.txt", "sub/b.txt", "sub/deeper/c.txt");
            String dir = Path.Combine(root, "out");

            tasks.ExtractZipTo(zip, dir);
            // Changing one extracted file and extracting again shows that a second ExtractZipTo
            // replaces existing files instead of throwing.
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "changed");
            tasks.ExtractZipTo(zip, dir);

            Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(dir, "a.txt")));
            Assert.Equal("content of sub/b.txt", File.ReadAllText(Path.Combine(dir, "sub", "b.txt")));
            Assert.Equal("content of sub/deeper/c.txt", File.ReadAllText(Path.Combine(dir, "sub", "deeper", "c.txt")));
        }

        [Fact]
        public void RMPackExtractReturnsTheFirstRMPackOrNull()
        {
            // The extension match ignores case: "first.RMPack" is found first in entry order, and
            // "second.rmpack" is skipped.
            String zip = MakeZip("readme.txt", "maps/first.RMPack", "second.rmpack");

            String path = VCUACTasks.RMPackExtract(zip, root);

            // The returned path is root combined with the entry name, forward slash included.
            Assert.Equal(Path.Combine(root, "maps/first.RMPack"), path);
            Assert.Equal("content of maps/first.RMPack", File.ReadAllText(path));
            Assert.False(File.Exists(Path.Combine(root, "second.rmpack")));
            // A zip with no matching entry returns null.
            Assert.Null(VCUACTasks.RMPackExtract(MakeZip("readme.txt"), root));
        }

        [Fact]
        public void OPExtractSplitsPackagesAndTheFirstXml()
        {
            // Entries ending in .zip, in any case, go to "packages". Only the first .xml goes to
            // "offline", so "other.xml" is never written.
            String zip = MakeZip("one.zip", "offline.xml", "two.ZIP", "other.xml");
            String outRoot = Path.Combine(root, "op");

            String xml = VCUACTasks.OPExtract(zip, outRoot);

            Assert.Equal(Path.Combine(outRoot, "offline", "offline.xml"), xml);
            Assert.Equal("content of offline.xml", File.ReadAllText(xml));
            // "offline" must hold exactly the one xml file, proving the second xml was not
            // extracted.
            Assert.Equal(new[] { "offline.xml" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(outRoot, "offline")), Path.GetFileName));
            Assert.True(File.Exists(Path.Combine(outRoot, "packages", "one.zip")));
            Assert.True(File.Exists(Path.Combine(outRoot, "packages", "two.ZIP")));
            Assert.Null(VCUACTasks.OPExtract(MakeZip("one.zip"), outRoot));
        }

        [Fact]
        public void ExtractTextFileToMemoryReadsOneEntry()
        {
            String zip = MakeZip("a.txt", "sub/b.txt");

            Assert.Equal("content of sub/b.txt", VCUACTasks.ExtractTextFileToMemory(zip, "sub/b.txt"));
        }

        [Fact]
        public void CreateLinkLinksFoldersAndFiles()
        {
            String folder = Path.Combine(root, "game");
            String folderLink = Path.Combine(root, "game-link");
            String file = Path.Combine(root, "file.txt");
            String fileLink = Path.Combine(root, "file-link.txt");
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory(Path.Combine(root, "taken"));
            File.WriteAllText(Path.Combine(folder, "inside.txt"), "inside");
            File.WriteAllText(file, "before");

            Assert.True(tasks.CreateLink(folderLink, folder));
            Assert.True(tasks.CreateLink(fileLink, file));
            File.WriteAllText(fileLink, "after");

            Assert.Equal("inside", File.ReadAllText(Path.Combine(folderLink, "inside.txt")));
            Assert.Equal("after", File.ReadAllText(file));
            // Linking onto an existing folder throws IOException rather than replacing it.
            Assert.Throws<IOException>(() => tasks.CreateLink(Path.Combine(root, "taken"), folder));
        }

        [Fact]
        public void GetDirectoryLinkTellsWhereAFolderLinkPoints()
        {
            String folder = Path.Combine(root, "game");
            String link = Path.Combine(root, "game-link");
            Directory.CreateDirectory(folder);
            tasks.CreateLink(link, folder);

            // A link's target comes back with a trailing backslash appended. A plain folder or a
            // missing path gives an empty string.
            Assert.Equal(folder + "\\", tasks.GetDirectoryLink(link));
            Assert.Equal("", tasks.GetDirectoryLink(folder));
            Assert.Equal("", tasks.GetDirectoryLink(Path.Combine(root, "missing")));
        }

        [Fact]
        public void ClearDirectoryEmptiesTheFolderWithoutFollowingLinks()
        {
            String dir = Path.Combine(root, "clear");
            String outside = Path.Combine(root, "outside");
            Directory.CreateDirectory(Path.Combine(dir, "sub", "deeper"));
            Directory.CreateDirectory(outside);
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "sub", "deeper", "b.txt"), "b");
            // The read-only flag checks that ClearDirectory also removes files that would refuse a
            // plain delete.
            File.SetAttributes(Path.Combine(dir, "a.txt"), FileAttributes.ReadOnly);
            File.WriteAllText(Path.Combine(outside, "kept.txt"), "kept");
            // The link inside the folder points outside it. Clearing must remove the link and
            // leave the target's files in place.
            tasks.CreateLink(Path.Combine(dir, "link"), outside);

            tasks.ClearDirectory(dir);

            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(outside, "kept.txt")));
        }

        [Fact]
        public void ProcessStartReturnsExitCodeAndStandardError()
        {
            String output;

            // Only standard error is returned in output, and the child's exit code is the return
            // value.
            int exitCode = tasks.ProcessStart("sh", "-c \"echo oops >&2; exit 3\"", out output);

            Assert.Equal(3, exitCode);
            Assert.Equal("oops\n", output);

            // The child writes 100000 characters to standard output and then reads standard input.
            // The test expects exit code 0 and only "done", so neither a full output pipe nor the
            // pending read may stall ProcessStart.
            exitCode = tasks.ProcessStart("sh", "-c \"printf %100000s x; read x; echo done >&2\"", out output);

            Assert.Equal(0, exitCode);
            Assert.Equal("done\n", output);
        }

        [Fact]
        public void FileTasksCopyMoveCreateAndDelete()
        {
            String a = Path.Combine(root, "a.txt"), b = Path.Combine(root, "b.txt"), c = Path.Combine(root, "c.txt");
            File.WriteAllText(a, "data");

            tasks.CopyFile(a, b);
            tasks.MoveFile(b, c);
            tasks.DeleteFile(a);
            tasks.CreateEmptyFile(a);

            Assert.False(File.Exists(b));
            Assert.Equal("data", File.ReadAllText(c));
            Assert.Equal(0, new FileInfo(a).Length);
            // CopyFile does not overwrite: copying onto the now existing a.txt throws IOException.
            Assert.Throws<IOException>(() => tasks.CopyFile(c, a));
        }

        [Fact]
        public void CreateWarningFileWritesOnceAndKeepsAnExistingOne()
        {
            String first = Path.Combine(root, "first"), second = Path.Combine(root, "second");
            Directory.CreateDirectory(first);
            Directory.CreateDirectory(second);
            // The exact file name is checked, so CreateWarningFile must keep using this spelling.
            String name = "##WARNING## Dont delete anything within this directory structure!!!.txt";
            File.WriteAllText(Path.Combine(second, name), "own text");

            tasks.CreateWarningFile(first);
            tasks.CreateWarningFile(second);

            // A folder without the file gets the default text, and an existing file keeps its own
            // text.
            Assert.StartsWith("If you delete something", File.ReadAllText(Path.Combine(first, name)));
            Assert.Equal("own text", File.ReadAllText(Path.Combine(second, name)));
        }

        [Fact]
        public void DirectoryTasksCreateEnterAndDelete()
        {
            String dir = Path.Combine(root, "dir");
            // The current directory is process-wide, so it is saved and restored, or later tests
            // would run relative to a deleted folder.
            String previous = tasks.GetCurrentDirectory();

            tasks.CreateDirectory(Path.Combine(dir, "sub"));
            tasks.SetCurrentDirectory(dir);
            String current = tasks.GetCurrentDirectory();
            tasks.SetCurrentDirectory(previous);

            Assert.Equal(dir, current);
            Assert.True(tasks.DirectoryExists(Path.Combine(dir, "sub")));
            // A non-recursive delete of a folder that is not empty throws, and the recursive
            // delete then succeeds.
            Assert.Throws<IOException>(() => tasks.DeleteDirectory(dir, false));
            tasks.DeleteDirectory(dir, true);
            Assert.False(tasks.DirectoryExists(dir));
        }

        [Fact]
        public void StoreGameSetupWritesTheKeyItIsGiven()
        {
            // A unique subkey keeps runs apart, and the finally block removes it from both hives
            // even if an assertion fails.
            String subKey = @"Software\SelneRoTests\" + Guid.NewGuid().ToString("N");
            try
            {
                tasks.StoreGameSetup(6, subKey, "/games/user");
                Assert.Equal("/games/user", Registry.CurrentUser.OpenSubKey(subKey).GetValue("InstallationDirectory"));

                tasks.StoreGameSetup(5, subKey, "/games/machine");
                Assert.Equal("/games/machine", Registry.LocalMachine.OpenSubKey(subKey).GetValue("InstallationDirectory"));
                // Code 5 writes to LocalMachine and also clears the value that code 6 left under
                // CurrentUser.
                Assert.Null(Registry.CurrentUser.OpenSubKey(subKey).GetValue("InstallationDirectory"));

                // Code 7 writes to neither hive: CurrentUser stays empty and LocalMachine keeps
                // "/games/machine".
                tasks.StoreGameSetup(7, subKey, "/games/other");
                Assert.Null(Registry.CurrentUser.OpenSubKey(subKey).GetValue("InstallationDirectory"));
                Assert.Equal("/games/machine", Registry.LocalMachine.OpenSubKey(subKey).GetValue("InstallationDirectory"));
            }
            finally
            {
                // The false argument stops the delete from throwing when a hive never received the
                // subkey.
                Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(subKey, false);
            }
        }
    }
}
