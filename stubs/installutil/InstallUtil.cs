// Stand-in for Windows' InstallUtil.exe, which is not on this machine: it runs the install or
// uninstall events of each RunInstaller(true) installer in an assembly. Nothing more: no rollback,
// commit, log file or help text.
// Usage: installutil [-u] [/assemblypath=PATH] ASSEMBLY
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

public static class InstallUtil
{
    public static void Main(string[] args)
    {
        string assemblyFile = args.Last();
        // Windows' installutil hands on the assembly's own full path unless one is given.
        string path = args.Where(a => a.StartsWith("/assemblypath=")).Select(a => a.Substring("/assemblypath=".Length))
            .DefaultIfEmpty(Path.GetFullPath(assemblyFile)).Last();
        // Windows always has this key; Mono's registry starts without it.
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run").Close();
        // Mono's Installer.Install and Uninstall raise no events, so the protected steps are called.
        string[] steps = args.Contains("-u") ? new[] { "OnBeforeUninstall", "OnAfterUninstall" } : new[] { "OnBeforeInstall", "OnAfterInstall" };
        foreach (Type type in Assembly.LoadFrom(assemblyFile).GetTypes())
        {
            var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
            if (runInstaller == null || !runInstaller.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                continue;
            var installer = (Installer)Activator.CreateInstance(type);
            // Mono's InstallContext parser lowercases values, so the path is set as given.
            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = path;
            foreach (string step in steps)
                typeof(Installer).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(installer, new object[] { new Hashtable() });
        }
    }
}
