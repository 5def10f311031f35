using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using InstallClass;
using Microsoft.Win32;
using Xunit;

// Every test here touches the HKLM Run value, the current folder and PATH, so they run one at a
// time: a test class is one xunit collection.
public class InstallerTests
{
    const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
    static readonly string Assembly = typeof(Installer1).Assembly.Location;

    static object RunValue()
    {
        using (var run = Registry.LocalMachine.CreateSubKey(RunKey))
            return run.GetValue("Power2.0");
    }

    [Fact]
    public void InstallRegistersUserInterfaceInTheAssemblyFolder()
    {
        InstallUtil.Main(new[] { @"/assemblypath=D:\Apps\Power2.0\InstallClass.dll", Assembly });
        Assert.Equal(@"D:\Apps\Power2.0\UserInterface.exe", RunValue());
    }

    // Makes a new current folder and puts stubs/ on PATH for an uninstall.
    static void EnterNewFolderWithStubs()
    {
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
        Environment.SetEnvironmentVariable("PATH", stubs + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("CMD_LOG", null);
    }

    // Runs the uninstall in a new folder with stubs/ on PATH, checks that the UI has ended, the data
    // file is gone and the Run value removed, and returns the cmd.exe log: both cmd sessions have
    // ended by the time the uninstall returns.
    static string[] Uninstall(string dataFile)
    {
        EnterNewFolderWithStubs();
        File.WriteAllText(dataFile, "");
        File.Copy("/bin/sleep", "UserInterface");
        using (Process ui = Process.Start(Path.GetFullPath("UserInterface"), "60"))
        {
            // Mono's CloseMainWindow sends SIGTERM at once; a stopped UI holds it, as a window that
            // has not closed yet when Kill comes. One already gone would make Kill throw.
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllText("/proc/" + ui.Id + "/comm").Trim() == "UserInterface", 5000));
            Process.Start("kill", "-STOP " + ui.Id).WaitForExit();
            InstallUtil.Main(new[] { "-u", Assembly });
            Assert.True(ui.WaitForExit(5000));
        }
        Assert.False(File.Exists(dataFile));
        Assert.Null(RunValue());
        return File.ReadAllLines("cmd.log");
    }

    [Fact]
    public void UninstallClosesTheUIAndCleansUpTheRunValueFolder()
    {
        using (var run = Registry.LocalMachine.CreateSubKey(RunKey))
            run.SetValue("Power2.0", @"D:\Apps\Power2.0\UserInterface.exe");
        Assert.Equal(new[] { "D:", @"cd ""D:\Apps\Power2.0""", "installutil -u Power2service.exe", "exit",
            "netsh advfirewall firewall delete rule name = Power2Service", "exit" },
            Uninstall(@"D:\Apps\Power2.0\Data.mdb"));
    }

    [Fact]
    public void UninstallWithoutRunValueUsesTheDefaultFolder()
    {
        using (var run = Registry.LocalMachine.CreateSubKey(RunKey))
            run.DeleteValue("Power2.0", false);
        string[] log = Uninstall(@"C:\Program Files\Power2.0\Data.mdb");
        Assert.Equal(new[] { "C:", @"cd ""C:\Program Files\Power2.0""" }, log.Take(2));
    }

    [Fact]
    public void UninstallStopsWithAnErrorWhenTheDataFileCannotBeDeleted()
    {
        using (var run = Registry.LocalMachine.CreateSubKey(RunKey))
            run.SetValue("Power2.0", @"D:\Apps\Power2.0\UserInterface.exe");
        EnterNewFolderWithStubs();
        // A folder can't be deleted as a file: access is denied, and no retry changes that.
        Directory.CreateDirectory(@"D:\Apps\Power2.0\Data.mdb");
        Task uninstall = Task.Run(() => InstallUtil.Main(new[] { "-u", Assembly }));
        var error = Assert.Throws<AggregateException>(() => uninstall.Wait(10000));
        Assert.IsType<UnauthorizedAccessException>(error.InnerException.InnerException);
    }
}
