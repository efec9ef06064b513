/*
 * Exposes file, directory, process, zip and registry operations as a COM class so another process
 * can have them carried out for it. Clients reach it through the ComImport interface with the same
 * GUID in UACCall, whose methods must stay in the same order as IVCUACTasks here. On Windows NT 6
 * and later, registration marks the class for the COM elevation moniker and the default DLL
 * surrogate, so a non-elevated caller can create it in an elevated process. Most instance methods
 * wrap one System.IO or registry call and pass its exceptions to the caller; the static helpers,
 * hidden from COM, unpack archives in-process.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SelneRo.SupCom.VersionChooserGUI.UACCall;

namespace SelneRo.SupCom.VersionChooserGUI.UAC
{
    /// <summary>
    /// Dual COM interface of the task server; its GUID and method order are shared with the
    /// ComImport declaration in UACCall, so a change here must be made there too.
    /// </summary>
    [GuidAttribute(Guids.IInstallerInterface)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IVCUACTasks
    {
        [ComVisible(true)]
        void SetCallback(IVCUACCallback cb);

        [ComVisible(true)]
        int ProcessStart(String command, String arguments, out String output); //returns exitCode

        [ComVisible(true)]
        void CopyFile(String src, String dest);

        [ComVisible(true)]
        void DeleteFile(String fileName);

        [ComVisible(true)]
        void MoveFile(String oldFileName, String newFileName);

        [ComVisible(true)]
        void CreateEmptyFile(String fileName);

        [ComVisible(true)]
        void CreateWarningFile(String path);

        [ComVisible(true)]
        void ClearDirectory(String path);

        [ComVisible(true)]
        void CreateDirectory(String path);

        [ComVisible(true)]
        Boolean DirectoryExists(String path);

        [ComVisible(true)]
        void SetCurrentDirectory(String path);

        [ComVisible(true)]
        String GetCurrentDirectory();

        [ComVisible(true)]
        void DeleteDirectory(String path, Boolean recursiv);

        [ComVisible(true)]
        void ExtractZipTo(String zipFile, String path);

        [ComVisible(true)]
        Boolean CreateLink(String sourceName, String existingName);

        [ComVisible(true)]
        void StoreGameSetup(Int32 key, String subKey, String directory);

        [ComVisible(true)]
        String GetDirectoryLink(String dir);
    }

    /// <summary>
    /// ClassInterfaceType.None leaves IVCUACTasks as the only interface COM clients see, and the
    /// class GUID is the CLSID that RegisterForElevation writes its elevation data under.
    /// </summary>
    [GuidAttribute(Guids.IInstallerClass)]
    [ClassInterface(ClassInterfaceType.None)]
    public class VCUACTasks : IVCUACTasks
    {
        IVCUACCallback callback = null;

        public VCUACTasks() {}

        [ComVisible(true)]
        public void SetCallback(IVCUACCallback cb)
        {
            callback = cb;
        }

        /// <summary>
        /// Runs command with arguments in a hidden window and returns its exit code, waiting up to
        /// 20 seconds per attempt; output receives the text read from the child's standard error
        /// stream, or an empty string if the child had not exited.
        /// </summary>
        [ComVisible(true)]
        public int ProcessStart(String command, String arguments, out String output)
        {
            Int32 retryCount = 0;
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
            psi.FileName = command;
            psi.Arguments = arguments;
            // Redirecting the standard streams requires UseShellExecute to be false.
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;

            System.Diagnostics.Process p;
            System.Threading.Tasks.Task<String> error;

            while (true)
            {
                p = System.Diagnostics.Process.Start(psi);
                // The child gets no input and its output is read while it runs, so no open or full
                // pipe keeps it from ending.
                p.StandardInput.Close();
                p.StandardOutput.ReadToEndAsync();
                error = p.StandardError.ReadToEndAsync();

                if (p.WaitForExit(20000))
                {
                    //No timeout.
                    break;
                }


                //kill the process
                p.Kill();

                // Stops retrying if the killed child does not end within 10 seconds or three
                // restarts have already been made. Example: when every run times out, retryCount
                // is 0, 1 and 2 after the first three kills and 3 after the fourth, which breaks
                // the loop, so the command starts at most four times.
                if (!p.WaitForExit(10000) || retryCount >= 3)
                {
                    break;
                }

                // Only the abandoned attempt's Process is released here; the last one is disposed
                // after its result is read.
                p.Dispose();
                // try again to start process
                ++retryCount;
            }

            // A killed process that has not ended yet has no exit code; -1 is the one Kill gives it
            // on Windows.
            Boolean exited = p.HasExited;
            // error.Result blocks until the asynchronous read of standard error completes.
            output = exited ? error.Result : "";
            int exitCode = exited ? p.ExitCode : -1;
            p.Dispose();

            return exitCode;
        }

        [ComVisible(true)]
        public void CopyFile(String src, String dest)
        {
            File.Copy(src, dest);
        }

        [ComVisible(true)]
        public void DeleteFile(String fileName)
        {
            File.Delete(fileName);
        }

        [ComVisible(true)]
        public void MoveFile(String oldFileName, String newFileName)
        {
            File.Move(oldFileName, newFileName);
        }

        /// <summary>
        /// File.Create truncates an existing file to zero length, so the file ends up empty either
        /// way.
        /// </summary>
        [ComVisible(true)]
        public void CreateEmptyFile(String fileName)
        {
            Stream file = File.Create(fileName);
            file.Close();
        }

        /// <summary>
        /// Writes a fixed notice file into path and leaves an existing one untouched; path must
        /// already exist or File.CreateText throws.
        /// </summary>
        [ComVisible(true)]
        public void CreateWarningFile(String path)
        {
            String warningFile = Path.Combine(path, "##WARNING## Dont delete anything within this directory structure!!!.txt");
            if ( File.Exists(warningFile) )
            {
                //only make the file if it doesnt exists
                return;
            }

            StreamWriter sw = File.CreateText(warningFile);

            sw.Write("If you delete something within this directory structure, you may corrupt the whole game. Use 'Sup Com Replay Manager' to uninstall packages.");

            sw.Close();
        }

        /// <summary>
        /// Empties path without deleting path itself: files are removed, ordinary subdirectories
        /// are emptied recursively and then deleted, and reparse points such as junctions are
        /// deleted without being entered, so the directories they point to keep their contents.
        /// </summary>
        [ComVisible(true)]
        public void ClearDirectory(String path)
        {
            DirectoryInfo dir = new DirectoryInfo(path);

            foreach (FileInfo fi in dir.GetFiles())
            {
                // File.Delete throws on a read-only file, so the file's attributes are cleared
                // first, which drops the read-only flag.
                if ((fi.Attributes & FileAttributes.ReadOnly) > 0)
                {
                    fi.Attributes -= fi.Attributes;
                }

                //delete file in each case, cause we cant detect if there a JCT link or a normal directory.
                //JCT links might have root permissions, but it doesnt prevent us from getting info of a file.
                File.Delete(fi.FullName);
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                // we dont want to run into JCT links like "/XXX/game/" where "/XXX/" ist the link name
                if ((di.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    this.ClearDirectory(di.FullName);
                }

                //we must delete it no matter if it is empty or if it contains files.
                //If it is a JCT or normal directory, this means we also assume that the contained file count is always 0
                //because the files got removed in the recursive call. But the non empty normal directory would qualify for the
                //deletion and then we cant delete the normal directory.
                //So thats why we always delete, even if it contains something.
                Directory.Delete(di.FullName);
            }
        }

        [ComVisible(true)]
        public void CreateDirectory(String path)
        {
            Directory.CreateDirectory(path);
        }

        [ComVisible(true)]
        public Boolean DirectoryExists(String path)
        {
            return Directory.Exists(path);
        }

        [ComVisible(true)]
        public void SetCurrentDirectory(String path)
        {
            Directory.SetCurrentDirectory(path);
        }

        [ComVisible(true)]
        public String GetCurrentDirectory()
        {
            return Directory.GetCurrentDirectory();
        }

        [ComVisible(true)]
        public void DeleteDirectory(String path, Boolean recursiv)
        {
            Directory.Delete(path, recursiv);
        }

        /// <summary>
        /// Unpacks every entry of zipFile below path, with the true flag allowing existing files to
        /// be overwritten as in the helpers below; the finally block releases the archive even when
        /// extraction throws.
        /// </summary>
        [ComVisible(true)]
        public void ExtractZipTo(String zipFile, String path)
        {
            Ionic.Utils.Zip.ZipFile zf = Ionic.Utils.Zip.ZipFile.Read(zipFile);

            try
            {
                zf.ExtractAll(path, true);
            }
            finally
            {
                zf.Dispose();
            }
        }

        /// <summary>
        /// Returns the Boolean from Win32Interop.CreateLink unchanged.
        /// </summary>
        [ComVisible(true)]
        public Boolean CreateLink(String sourceName, String existingName)
        {
            return Win32Interop.CreateLink(sourceName, existingName);
        }

        /// <summary>
        /// Writes directory as the InstallationDirectory value under subKey of HKEY_LOCAL_MACHINE
        /// when key is 5, or of HKEY_CURRENT_USER when key is 6; any other key returns without
        /// writing.
        /// </summary>
        [ComVisible(true)]
        public void StoreGameSetup(Int32 key, String subKey, String directory)
        {
            Microsoft.Win32.RegistryKey hkey;

            switch (key)
            {
                case 5: hkey = Microsoft.Win32.Registry.LocalMachine; break;
                case 6: hkey = Microsoft.Win32.Registry.CurrentUser; break;
                default: return;
            }

            // CreateSubKey opens the key for writing, creating it if missing; a null result skips
            // all writes.
            hkey = hkey.CreateSubKey(subKey);
            if (hkey != null)
            {
                hkey.SetValue("InstallationDirectory", directory);
                hkey.Close();

                // Original SupCom WinLaunch Bug compensation
                if (key == 5)
                {
                    // After a machine-wide write, the same value is removed from the current
                    // user's copy of subKey, so only the machine-wide setting remains; a missing
                    // user key or value is ignored.
                    hkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey, true);
                    if (hkey != null)
                    {
                        try
                        {
                            hkey.DeleteValue("InstallationDirectory");
                        }
                        catch (Exception)
                        {
                            //value doesnt exist, we dont even care.
                        }
                        hkey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever Win32Interop.GetDirectoryLinkedDestination gives for dir.
        /// </summary>
        [ComVisible(true)]
        public string GetDirectoryLink(String dir)
        {
            return Win32Interop.GetDirectoryLinkedDestination(dir);
        }

#region COM REGISTRATION HELPER

        /// <summary>
        /// Called when the assembly is registered for COM; on Windows NT 6 and later it adds
        /// elevation data for the class, with string resource id 100 for its display name.
        /// </summary>
        [ComRegisterFunction]
        public static void DllRegisterServer(Type t)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT
                && Environment.OSVersion.Version.Major >= 6)
            {
                RegisterForElevation(System.Reflection.Assembly.GetExecutingAssembly().Location,
                    Guids.IInstallerClass, Guids.AppId, 100);
            }
        }

        /// <summary>
        /// Removes the two AppID subkeys that RegisterForElevation creates; the values written
        /// under the CLSID key are not touched here, and DeleteSubKey throws if either subkey is
        /// absent.
        /// </summary>
        [ComUnregisterFunction]
        public static void DllUnregisterServer(Type t)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT
                && Environment.OSVersion.Version.Major >= 6)
            {
                // Remove the elevation registry data
                Microsoft.Win32.RegistryKey keyAppId = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("AppID", true);
                keyAppId.DeleteSubKey("{" + Guids.AppId + "}");
                keyAppId.DeleteSubKey(Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                keyAppId.Close();
            }
        }

        /// <summary>
        /// Fills in what COM needs to create classToElevate through the elevation moniker: the
        /// CLSID key gets AppId and LocalizedString values and an Elevation subkey with Enabled set
        /// to 1, and the AppID entries name the assembly and select the default surrogate. The
        /// CLSID key must already exist, as OpenSubKey returns null otherwise.
        /// </summary>
        [ComVisible(false)]
        private static void RegisterForElevation(String assemblyLocation,
            String classToElevate, String appId, Int32 localizedStringId)
        {
            Microsoft.Win32.RegistryKey keyApp = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
                @"CLSID\{" + classToElevate + "}", true);

            keyApp.SetValue("AppId", "{" + appId + "}", Microsoft.Win32.RegistryValueKind.String);
            // The value is an @, the assembly path, a comma and the negated resource id; for
            // example id 100 gives a value ending in ,-100.
            keyApp.SetValue("LocalizedString", "@" + assemblyLocation + ",-" + localizedStringId.ToString(),
                Microsoft.Win32.RegistryValueKind.String);

            Microsoft.Win32.RegistryKey extKey = keyApp.CreateSubKey("Elevation");
            extKey.SetValue("Enabled", 1, Microsoft.Win32.RegistryValueKind.DWord);
            extKey.Close();

            keyApp.Close();

            Microsoft.Win32.RegistryKey keyAppId = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("AppID", true);

            Microsoft.Win32.RegistryKey keyAppName = keyAppId.CreateSubKey("{" + appId + "}");
            keyAppName.SetValue(null, Path.GetFileNameWithoutExtension(assemblyLocation));
            // An empty DllSurrogate value makes COM load the DLL into the system's default
            // surrogate process.
            keyAppName.SetValue("DllSurrogate", "", Microsoft.Win32.RegistryValueKind.String);
            keyAppName.Close();

            // A subkey named after the assembly file maps it back to the same AppID.
            Microsoft.Win32.RegistryKey keyAssembly = keyAppId.CreateSubKey(Path.GetFileName(assemblyLocation));
            keyAssembly.SetValue("AppID", "{" + appId + "}", Microsoft.Win32.RegistryValueKind.String);
            keyAssembly.Close();

            keyAppId.Close();
        }
#endregion

#region Helper
        /// <summary>
        /// Extracts the first entry whose name, compared in lower case, ends in .rmpack into outDir
        /// and returns outDir combined with the entry name, or null when no entry matches. The
        /// finally block disposes the archive even on the early return.
        /// </summary>
        [ComVisible(false)]
        public static String RMPackExtract(String fileName, String outDir)
        {
            // returns RMPack file or null for error
            Ionic.Utils.Zip.ZipFile szip = new Ionic.Utils.Zip.ZipFile(fileName);

            try
            {
                foreach (Ionic.Utils.Zip.ZipEntry ze in szip)
                {
                    if (ze.FileName.ToLower().EndsWith(".rmpack"))
                    {
                        ze.Extract(outDir, true); //overwrite allowed
                        return Path.Combine(outDir, ze.FileName); //absolute path
                    }
                }
            }
            finally
            {
                szip.Dispose();
            }
            return null;
        }

        /// <summary>
        /// Extracts each entry ending in .zip into the packages subfolder and the first entry
        /// ending in .xml into the offline subfolder of outRootDir, creating all three folders as
        /// needed, and returns the path of that XML file or null if there was none. Other entries
        /// are skipped.
        /// </summary>
        [ComVisible(false)]
        public static String OPExtract(String fileName, String outRootDir)
        {
            // this function splits packages and packages.zip and the offline xml
            // into each directory of the root.
            Ionic.Utils.Zip.ZipFile szip = new Ionic.Utils.Zip.ZipFile(fileName);
            // Stays null until the first XML entry is extracted; from then on, later XML entries
            // are ignored.
            string xmlFile = null;

            try
            {
                if (!Directory.Exists(outRootDir))
                {
                    Directory.CreateDirectory(outRootDir);
                }

                string outPackagesDir = Path.Combine(outRootDir, "packages");
                if (!Directory.Exists(outPackagesDir))
                {
                    Directory.CreateDirectory(outPackagesDir);
                }

                string outOfflineDir = Path.Combine(outRootDir, "offline");
                if (!Directory.Exists(outOfflineDir))
                {
                    Directory.CreateDirectory(outOfflineDir);
                }

                foreach (Ionic.Utils.Zip.ZipEntry ze in szip)
                {
                    if (ze.FileName.ToLower().EndsWith(".zip"))
                    {
                        ze.Extract(outPackagesDir, true); //overwrite allowed
                    }
                    else if (ze.FileName.ToLower().EndsWith(".xml") && xmlFile == null) //protect from other xml in archiv
                    {
                        ze.Extract(outOfflineDir, true); //overwrite allowed
                        xmlFile = Path.Combine(outOfflineDir, ze.FileName); //absolute path
                    }
                }
            }
            finally
            {
                szip.Dispose();
            }
            return xmlFile;
        }

        /// <summary>
        /// Reads the entry contentFile of zipFile into memory and returns it as text, decoded by
        /// StreamReader's default UTF-8 with byte-order-mark detection.
        /// </summary>
        [ComVisible(false)]
        public static String ExtractTextFileToMemory(String zipFile, String contentFile)
        {
            Ionic.Utils.Zip.ZipFile zf = Ionic.Utils.Zip.ZipFile.Read(zipFile);
            
            try
            {
                MemoryStream ms = new MemoryStream(4000);

                zf.Extract( contentFile, ms);

                // Extraction leaves the position at the end of the written data, so it is rewound
                // before reading.
                ms.Position = 0;
                TextReader tr = new StreamReader(ms);

                String res = tr.ReadToEnd();

                tr.Close();

                ms.Close();
                ms.Dispose();

                return res;
            }
            finally
            {
                zf.Dispose();
            }
        }
#endregion //Helper
    }
}
