using InstallClass;
using Microsoft.Win32;
using Xunit;

// Every test here touches the HKLM Run value, so they run one at a time: a test class is one xunit
// collection.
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
}
