/*
 * Creates file and folder links with a Windows call chosen by OS version, and reads back where a
 * folder junction points. CreateLink is the entry point. On NT 6 or later it calls
 * CreateSymbolicLink. Otherwise it writes a mount-point reparse buffer for folders, or makes a
 * hard link for files. GetDirectoryLinkedDestination opens a folder as a reparse point, reads its
 * reparse data and decodes the substitute name. Both reparse paths share the header constants and
 * a 16 KB unmanaged buffer: the 16-byte header plus the 0x3FF0-byte path array comes to exactly
 * 0x4000 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace SelneRo.SupCom.VersionChooserGUI.UAC
{
    [ComVisible(false)]
    internal class Win32Interop
    {
        [DllImport("Kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CreateSymbolicLink(string  symLinkFileName, string targetFileName, uint dwFlags);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool CreateHardLink(string fileName, string existingFileName, IntPtr securityAttributes);

        /// <summary>
        /// Stores file attributes
        /// </summary>
        [Flags]
        public enum EFileAttributes : uint
        {
            Readonly = 0x00000001,
            Hidden = 0x00000002,
            System = 0x00000004,
            Directory = 0x00000010,
            Archive = 0x00000020,
            Device = 0x00000040,
            Normal = 0x00000080,
            Temporary = 0x00000100,
            SparseFile = 0x00000200,
            ReparsePoint = 0x00000400,
            Compressed = 0x00000800,
            Offline = 0x00001000,
            NotContentIndexed = 0x00002000,
            Encrypted = 0x00004000,
            Write_Through = 0x80000000,
            Overlapped = 0x40000000,
            NoBuffering = 0x20000000,
            RandomAccess = 0x10000000,
            SequentialScan = 0x08000000,
            DeleteOnClose = 0x04000000,
            BackupSemantics = 0x02000000,
            PosixSemantics = 0x01000000,
            OpenReparsePoint = 0x00200000,
            OpenNoRecall = 0x00100000,
            FirstPipeInstance = 0x00080000
        }

        /// <summary>
        /// File access enum. If you need to write to the drive you will need to use GenericWrite and remember to open your file using the FILE_FLAG_BACKUP_SEMANTICS flag.
        /// </summary>
        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000,
            GenericExecute = 0x20000000,
            GenericAll = 0x10000000
        }

        /// <summary>
        /// File share for the dwShareMode, using zero for exclusive access.
        /// </summary>
        [Flags]
        public enum EFileShare : uint
        {
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002,
            Delete = 0x00000004
        }

        /// <summary>
        /// What to do if the file already exists, pass into dwCreationDisposition.
        /// </summary>
        public enum ECreationDisposition : uint
        {
            New = 1,
            CreateAlways = 2,
            OpenExisting = 3,
            OpenAlways = 4,
            TruncateExisting = 5
        }

        const int FSCTL_SET_REPARSE_POINT = 0x000900A4;
        const int FSCTL_GET_REPARSE_POINT = 0x000900a8;
        const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        /// <summary>
        /// The 8 header bytes are the tag (4), ReparseDataLength (2) and Reserved (2);
        /// ReparseDataLength counts only the bytes after them.
        /// </summary>
        const int REPARSE_DATA_BUFFER_HEADER_SIZE = 8;

        /// <summary>
        /// Mount-point reparse layout used for writing: header, then the four name offset/length
        /// fields in bytes, then the path array that holds both names.
        /// </summary>
        private struct REPARSE_DATA_BUFFER
        {
            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x3FF0)]
            public byte[] PathBuffer;
        };

        /// <summary>
        /// Same layout declared as a sequential class, because Marshal.PtrToStructure can fill an
        /// existing instance only for a reference type.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class REPARSE_DATA_BUFFER_READ
        {
            public uint ReparseTag;
            public ushort ReparseDataLength;
            public ushort Reserved;
            public ushort SubstituteNameOffset;
            public ushort SubstituteNameLength;
            public ushort PrintNameOffset;
            public ushort PrintNameLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 0x3FF0)]
            public byte[] PathBuffer;
        };

        [DllImport("kernel32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize, IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern IntPtr CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode, IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition,
        EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr hHandle);

        /// <summary>
        /// Same bit as EFileAttributes.ReparsePoint, for testing the value GetFileAttributes
        /// returns.
        /// </summary>
        internal const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x0400;

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool GetVolumeInformation(string RootPathName, StringBuilder VolumeNameBuffer,
        int VolumeNameSize, out uint VolumeSerialNumber, out uint MaximumComponentLength,
        out uint FileSystemFlags, StringBuilder FileSystemNameBuffer, int nFileSystemNameSize);

        [Flags]
        private enum FILE_FS_ATTRIBUTE_INFORMATION : int
        { // from NTIOAPI.H
            FILE_CASE_SENSITIVE_SEARCH = 0x00000001,
            FILE_CASE_PRESERVED_NAMES = 0x00000002,
            FILE_UNICODE_ON_DISK = 0x00000004,
            FILE_PERSISTENT_ACLS = 0x00000008,
            FILE_FILE_COMPRESSION = 0x00000010,
            FILE_VOLUME_QUOTAS = 0x00000020,
            FILE_SUPPORTS_SPARSE_FILES = 0x00000040,
            FILE_SUPPORTS_REPARSE_POINTS = 0x00000080,
            FILE_SUPPORTS_REMOTE_STORAGE = 0x00000100,
            FS_LFN_APIS = 0x00004000,
            FILE_VOLUME_IS_COMPRESSED = 0x00008000,
            FILE_SUPPORTS_OBJECT_IDS = 0x00010000,
            FILE_SUPPORTS_ENCRYPTION = 0x00020000,
            FILE_NAMED_STREAMS = 0x00040000,
            FILE_READ_ONLY_VOLUME = 0x00080000
        }

        [DllImport("kernel32.dll")]
        internal static extern uint GetFileAttributes(string lpFileName);

        /// <summary>
        /// Turns a new empty folder into a junction to existingDir. newDir must not exist yet, and
        /// the result is whatever DeviceIoControl reports.
        /// </summary>
        private static bool CreateDirectoryLinkAsJunction(string newDir, string existingDir)
        {
            // An existing folder is reported by exception, not by returning false.
            if (Directory.Exists(newDir))
                throw new IOException("Directory already exists");

            Directory.CreateDirectory(newDir);

            // BackupSemantics is needed to get a handle to a directory, and OpenReparsePoint opens
            // the folder itself rather than anything it points to.
            IntPtr handle = CreateFile(newDir, EFileAccess.GenericAll, EFileShare.None, IntPtr.Zero,
                ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics | EFileAttributes.OpenReparsePoint, IntPtr.Zero);

            // The substitute name must be an NT path, so "\??\" is prefixed and a trailing
            // backslash added when missing.
            string sb = existingDir;
            if (!sb.StartsWith(@"\??\"))
                sb = @"\??\" + sb;
            if (!sb.EndsWith("\\"))
                sb = sb + "\\";
            // All lengths are in UTF-16 bytes. For "C:\Games" the substitute name "\??\C:\Games\"
            // has 13 chars, giving targetLength 26, fullTargetLength 28 and realTargetLength 16.
            int targetLength = sb.Length * 2;
            int fullTargetLength = (sb.Length + 1) * 2;
            int realTargetLength = (existingDir.Length) * 2;

            // The path array holds the substitute name, a NUL, then the plain print name. That is
            // why the print name offset counts one extra character.
            sb = sb + "\0" + existingDir;

            // Continuing the example, sb is 13 + 1 + 8 = 22 chars, so uRet = 2 × 23 + 8 = 54.
            uint uRet = (uint)((2 * (sb.Length + 1)) + REPARSE_DATA_BUFFER_HEADER_SIZE);
            REPARSE_DATA_BUFFER reparseDataBuffer = new REPARSE_DATA_BUFFER();
            reparseDataBuffer.ReparseTag = IO_REPARSE_TAG_MOUNT_POINT;
            reparseDataBuffer.ReparseDataLength = (ushort)uRet;
            reparseDataBuffer.Reserved = 0;
            reparseDataBuffer.SubstituteNameOffset = 0;
            reparseDataBuffer.SubstituteNameLength = (ushort)targetLength;
            reparseDataBuffer.PrintNameOffset = (ushort)fullTargetLength;
            reparseDataBuffer.PrintNameLength = (ushort)realTargetLength;
            // The array must be exactly SizeConst long so that StructureToPtr can marshal it.
            reparseDataBuffer.PathBuffer = new byte[0x3ff0];
            Encoding.Unicode.GetBytes(sb).CopyTo(reparseDataBuffer.PathBuffer, 0);

            uint nBytesReturned = 0;
            // 16 KB holds the whole marshalled struct, header plus 0x3FF0 path bytes.
            IntPtr pInputBuffer = Marshal.AllocHGlobal(16 * 1024);
            Marshal.StructureToPtr(reparseDataBuffer, pInputBuffer, false);
            bool bRet = DeviceIoControl(handle, FSCTL_SET_REPARSE_POINT, pInputBuffer, uRet + REPARSE_DATA_BUFFER_HEADER_SIZE, IntPtr.Zero, 0, out nBytesReturned, IntPtr.Zero);
            // The buffer is freed and the handle closed whether or not the call succeeded, so
            // nothing unmanaged outlives the method.
            Marshal.FreeHGlobal(pInputBuffer);

            CloseHandle(handle);

            return bRet;
        }

        /// <summary>
        /// Makes sourceName a link to existingName and returns whether the Windows call succeeded.
        /// </summary>
        internal static bool CreateLink(string sourceName, string existingName)
        {
            // Major version 6 or later on the NT platform takes the symbolic-link path; any
            // earlier system falls back to junctions and hard links.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT &&
               Environment.OSVersion.Version.Major >= 6) //Vista or later
            {
                uint flags = 0;
                // The target, not the new link, decides the directory flag, so existingName must
                // already exist for a folder link to be made as one.
                if (Directory.Exists(existingName))
                {
                    flags = 1; //SYMBOLIC_LINK_FLAG_DIRECTORY
                }

                return CreateSymbolicLink(sourceName, existingName, flags);
            }
            else
            {
                if (Directory.Exists(existingName))
                {
                    return CreateDirectoryLinkAsJunction(sourceName, existingName);
                }
                else
                {
                    // Files on older systems get a hard link, which shares the file's data instead
                    // of pointing at a path.
                    return CreateHardLink(sourceName, existingName, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Returns the folder a junction points to without its "\??\" prefix. It returns "" for
        /// ordinary folders, other link kinds, failed calls or any exception.
        /// </summary>
        internal static string GetDirectoryLinkedDestination(string path)
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                // Folders without the reparse attribute return early without opening a handle. A
                // missing path throws here and ends in the catch.
                if ((di.Attributes & FileAttributes.ReparsePoint) == 0) { return ""; }
                IntPtr handle = CreateFile(path, EFileAccess.GenericRead, EFileShare.None, IntPtr.Zero,
                    ECreationDisposition.OpenExisting, EFileAttributes.BackupSemantics | EFileAttributes.OpenReparsePoint, IntPtr.Zero);
                IntPtr outBuffer = Marshal.AllocHGlobal(16 * 1024);
                uint nbBytesReturned = 0;
                // The output size 0x4000 matches the 16 KB buffer, so the whole reparse record can
                // be returned.
                bool b = DeviceIoControl(handle, FSCTL_GET_REPARSE_POINT, IntPtr.Zero, 0, outBuffer, 0x4000, out nbBytesReturned, IntPtr.Zero);
                // The handle is closed before the result is checked, so it is released on both
                // branches.
                CloseHandle(handle);
                if (!b)
                {
                    Marshal.FreeHGlobal(outBuffer);
                    return "";
                }

                REPARSE_DATA_BUFFER_READ reparseDataBuffer = new REPARSE_DATA_BUFFER_READ();
                Marshal.PtrToStructure(outBuffer, reparseDataBuffer);
                Marshal.FreeHGlobal(outBuffer);

                // Only mount-point data is decoded; other tags, such as symbolic links, give "".
                if (reparseDataBuffer.ReparseTag != IO_REPARSE_TAG_MOUNT_POINT) { return ""; }
                // Decodes SubstituteNameLength bytes from the start of the path array. For the
                // junction above, 26 bytes give "\??\C:\Games\", which becomes "C:\Games\" after
                // the prefix is stripped. The trailing backslash is kept.
                String targetDir = Encoding.Unicode.GetString(reparseDataBuffer.PathBuffer, 0, reparseDataBuffer.SubstituteNameLength);
                if (targetDir == null) { return ""; }
                if (targetDir.StartsWith(@"\??\"))
                    targetDir = targetDir.Substring(4);
                return targetDir;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
