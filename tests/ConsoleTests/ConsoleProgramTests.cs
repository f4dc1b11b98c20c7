using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

public class ConsoleProgramTests
{
    static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

    /// <summary>
    /// The returned folder ends with a separator, so callers can build paths with dir + name.
    /// </summary>
    static string CopyToTemp(params string[] files)
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(dir);
        foreach (string f in files)
        {
            File.Copy(Path.Combine(BinDir, f), dir + f);
        }
        return dir;
    }

    static string RunMono(string exe)
    {
        // Standard output is read to its end before WaitForExit. If the order were reversed, a
        // child that fills the pipe would block and the wait would time out.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"");
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        info.WorkingDirectory = Path.GetDirectoryName(exe);
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(0, p.ExitCode);
            return output;
        }
    }

    /// <summary>
    /// This waits up to 300 × 100 ms = 30 s for the file to appear. The extra 200 ms gives the
    /// writer time to finish once the file exists.
    /// </summary>
    static string WaitForFile(string path)
    {
        for (int i = 0; i < 300 && !File.Exists(path); i++)
        {
            Thread.Sleep(100);
        }
        Thread.Sleep(200);
        return File.ReadAllText(path);
    }

    static void WriteConfig(string dir, string appSettings)
    {
        File.WriteAllText(dir + "prireLin.exe.config",
            "<?xml version=\"1.0\"?><configuration><appSettings>" + appSettings + "</appSettings></configuration>");
    }

    static string WriteBrowser(string dir)
    {
        string script = dir + "browser.sh";
        // The script only records that it ran by writing opened.txt. chmod makes it executable so
        // it can be started directly.
        File.WriteAllText(script, "#!/bin/sh\necho started > \"" + dir + "opened.txt\"\n");
        Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
        return script;
    }

    [Fact]
    public void OpenWebSiteStartsTheConfiguredTarget()
    {
        string dir = CopyToTemp("prireLin.exe");
        WriteConfig(dir, "<add key=\"prireLin\" value=\"" + WriteBrowser(dir) + "\" />");

        RunMono(dir + "prireLin.exe");

        Assert.Equal("started", WaitForFile(dir + "opened.txt").Trim());
    }

    [Fact]
    public void OpenWebSiteWithoutKeyStartsNothing()
    {
        string dir = CopyToTemp("prireLin.exe");
        WriteConfig(dir, "<add key=\"other\" value=\"" + WriteBrowser(dir) + "\" />");

        RunMono(dir + "prireLin.exe");

        // The pause gives any wrongly started target time to write opened.txt before its absence
        // is checked.
        Thread.Sleep(1000);
        Assert.False(File.Exists(dir + "opened.txt"));
    }

    [Fact]
    public void UninstallDeletesDataAndStartsMsiexec()
    {
        string dir = CopyToTemp("UninStall.exe", "msiexec.exe");
        File.WriteAllText(dir + "DialyData.xml", "<DialyData />");
        File.WriteAllText(dir + "userData.dat", "data");
        Directory.CreateDirectory(dir + "tmp");
        File.WriteAllText(dir + "tmp/a.pre", "x");
        File.WriteAllText(dir + "tmp/b.jpg", "y");
        Directory.CreateDirectory(dir + "tmp/sub");
        File.WriteAllText(dir + "tmp/sub/c.jpg", "z");

        RunMono(dir + "UninStall.exe");

        Assert.False(File.Exists(dir + "DialyData.xml"));
        Assert.False(File.Exists(dir + "userData.dat"));
        Assert.False(Directory.Exists(dir + "tmp"));
        Assert.Equal("/x {088CA783-FE29-4E49-B385-F1A4CA117B1A} /qr", WaitForFile(dir + "msiexec.log").Trim());
    }
}
