/*
 * Declares the client-side view of the task server's COM interface: ComImport with the server's
 * interface GUID lets a caller cast the object it gets from COM to this type and call the server's
 * methods.
 */
using System;
using System.Runtime.InteropServices;
using SelneRo.SupCom.VersionChooserGUI.UAC;

namespace SelneRo.SupCom.VersionChooserGUI.UACCall
{
    /// <summary>
    /// As a dual interface it is called through the vtable, so the methods must keep the same order
    /// and signatures as the server's IVCUACTasks.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [GuidAttribute(Guids.IInstallerInterface)]
    public interface IVCUACTasks
    {
        void SetCallback(IVCUACCallback cb);
        int ProcessStart(String command, String arguments, out String output); //returns exitCode

        void CopyFile(String src, String dest);

        void DeleteFile(String fileName);
        void MoveFile(String oldFileName, String newFileName);

        void CreateEmptyFile(String fileName);
        void CreateWarningFile(String path);

        void ClearDirectory(String path);
        void CreateDirectory(String path);
        Boolean DirectoryExists(String path);

        void SetCurrentDirectory(String path);
        String GetCurrentDirectory();

        void DeleteDirectory(String path, Boolean recursiv);

        void ExtractZipTo(String zipFile, String path);

        Boolean CreateLink(String sourceName, String existingName);

        void StoreGameSetup(Int32 key, String subKey, String directory);
        String GetDirectoryLink(String dir);
    }
}
