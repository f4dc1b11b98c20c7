// Stand-in for Windows Installer (msiexec.exe), a host program that is not here. It removes
// nothing: it records the arguments it was started with in msiexec.log beside itself and prints them.
using System;
using System.IO;

namespace msiexec
{
    class Program
    {
        static void Main(string[] args)
        {
            string line = string.Join(" ", args);
            File.AppendAllText(AppDomain.CurrentDomain.BaseDirectory + "msiexec.log", line + Environment.NewLine);
            Console.WriteLine("msiexec " + line);
        }
    }
}
