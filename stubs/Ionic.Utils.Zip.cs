/*
 * Stand-in for the Ionic.Utils.Zip library, which no registry serves: only the classes and members
 * that VCUACTasks calls, reading the zip with the framework's System.IO.Compression.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Ionic.Utils.Zip
{
    /// <summary>
    /// Argument of the save delegates.
    /// </summary>
    public class SaveEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Argument of the save progress delegate.
    /// </summary>
    public class SaveProgressEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A zip file opened for reading; enumerates its entries.
    /// </summary>
    public class ZipFile : IEnumerable<ZipEntry>, IDisposable
    {
        private readonly ZipArchive archive;

        public ZipFile(String fileName)
        {
            archive = new ZipArchive(File.OpenRead(fileName), ZipArchiveMode.Read);
        }

        public static ZipFile Read(String fileName)
        {
            return new ZipFile(fileName);
        }

        /// <summary>
        /// Writes the content of the named entry into the stream.
        /// </summary>
        public void Extract(String fileName, Stream outputStream)
        {
            ZipArchiveEntry entry = archive.GetEntry(fileName);
            if (entry == null)
                throw new ArgumentException("The zip holds no entry " + fileName);

            using (Stream s = entry.Open())
            {
                s.CopyTo(outputStream);
            }
        }

        /// <summary>
        /// Extracts every entry below path, keeping the folders of the zip.
        /// </summary>
        public void ExtractAll(String path, bool wantOverwrite)
        {
            foreach (ZipEntry ze in this)
            {
                ze.Extract(path, wantOverwrite);
            }
        }

        public IEnumerator<ZipEntry> GetEnumerator()
        {
            foreach (ZipArchiveEntry entry in archive.Entries)
            {
                yield return new ZipEntry(entry);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    /// <summary>
    /// One entry of a zip file.
    /// </summary>
    public class ZipEntry
    {
        private readonly ZipArchiveEntry entry;

        internal ZipEntry(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// The entry's path inside the zip.
        /// </summary>
        public String FileName
        {
            get { return entry.FullName; }
        }

        /// <summary>
        /// Writes the entry below baseDirectory; an existing file is replaced only with overwrite,
        /// else IOException.
        /// </summary>
        public void Extract(String baseDirectory, bool overwrite)
        {
            String target = Path.Combine(baseDirectory, FileName);
            if (FileName.EndsWith("/"))
            {
                Directory.CreateDirectory(target);
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (Stream s = entry.Open())
            using (Stream f = new FileStream(target, overwrite ? FileMode.Create : FileMode.CreateNew))
            {
                s.CopyTo(f);
            }
        }
    }
}
