/*
 * Removes this program's leftover data files and tmp folder, then starts msiexec to uninstall one
 * product by its product code. Main passes the application base to DeleteDataFiles first, then
 * picks msiexec from the system directory, falling back to a copy beside the program.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace UninStall
{
    class Program
    {
        static void Main(string[] args)
        {
            // ApplicationBase normally ends with a directory separator, which is why
            // DeleteDataFiles appends file names with no separator.
            string dir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            DeleteDataFiles(dir);

            string strSysDir = Environment.SystemDirectory;

            Process myproc = new Process();

            Console.WriteLine("开始");
            if (File.Exists(strSysDir + @"\" + "msiexec.exe"))
            {
                myproc.StartInfo.FileName = strSysDir + @"\" + "msiexec.exe";
                Console.WriteLine("*1111*\n" + myproc.StartInfo.FileName);
            }
            else
            {
                myproc.StartInfo.FileName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "msiexec.exe";
                Console.WriteLine("*2222*\n" + myproc.StartInfo.FileName);
            }
            Console.WriteLine("指定路径");
            // The /x switch uninstalls the product with this code, and /qr runs it with reduced
            // UI.
            myproc.StartInfo.Arguments = @"/x {088CA783-FE29-4E49-B385-F1A4CA117B1A} /qr";
            // Start does not wait for msiexec to exit, so the closing message can print before the
            // uninstall finishes.
            myproc.Start();

            Console.WriteLine("结束");
        }


        /// <summary>
        /// Each item is checked for existence first, so a missing file or folder is skipped rather
        /// than raising an error.
        /// </summary>
        public static void DeleteDataFiles(string dir)
        {
            string t = dir + @"DialyData.xml";
            if (File.Exists(t))
            {
                File.Delete(t);
            }
            t = dir + @"userData.dat";
            if (File.Exists(t))
            {
                File.Delete(t);
            }

            string s = dir + @"tmp";
            if (Directory.Exists(s))
            {
                // Only plain files are deleted here; subfolders inside tmp go with the folder below.
                foreach (string d in Directory.GetFileSystemEntries(s))
                {
                    if (File.Exists(d))
                    {
                        File.Delete(d);

                    }
                }
                // The recursive flag also removes the subfolders the loop leaves.
                Directory.Delete(s, true);
            }
        }


    }
}
