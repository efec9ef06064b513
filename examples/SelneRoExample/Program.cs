/*
 * Does COM's part for VCUACTasks: creates it, hands it on as IVCUACTasks with a callback, and runs
 * the tasks for a zip and a folder: SelneRoExample.exe <zip> <folder>
 */
using System;
using SelneRo.SupCom.VersionChooserGUI.UAC;
using IVCUACCallback = SelneRo.SupCom.VersionChooserGUI.UACCall.IVCUACCallback;

namespace SelneRoExample
{
    /// <summary>
    /// Writes each state text that VCUACTasks reports to the console.
    /// </summary>
    class PrintingCallback : IVCUACCallback
    {
        public void UpdateStateChanged(String state)
        {
            Console.WriteLine("state: " + state);
        }
    }

    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("usage: SelneRoExample.exe <zip> <folder>");
                return 1;
            }
            // Full paths are resolved here because the tasks are given these strings as they are
            // and do not depend on later directory changes.
            String zip = System.IO.Path.GetFullPath(args[0]);
            String folder = System.IO.Path.GetFullPath(args[1]);
            // The link sits beside the folder, with the folder's name plus "-link".
            String link = folder + "-link";

            IVCUACTasks tasks = new VCUACTasks();
            tasks.SetCallback(new PrintingCallback());

            tasks.CreateDirectory(folder);
            tasks.CreateWarningFile(folder);
            tasks.ExtractZipTo(zip, folder);
            Console.WriteLine("extracted " + zip + " into " + folder);

            // An old link from an earlier run is removed first, since CreateLink throws
            // IOException when the path already exists.
            if (tasks.DirectoryExists(link))
            {
                tasks.DeleteDirectory(link, false);
            }
            Console.WriteLine("linked " + link + ": " + tasks.CreateLink(link, folder));
            Console.WriteLine(link + " points to " + tasks.GetDirectoryLink(link));

            // Code 6 stores the folder under CurrentUser, and 5 would store it under LocalMachine.
            tasks.StoreGameSetup(6, @"Software\SelneRoExample", folder);
            Console.WriteLine(@"stored InstallationDirectory under CurrentUser\Software\SelneRoExample");
            return 0;
        }
    }
}
