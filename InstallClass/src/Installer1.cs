/*
 * Hooks a Windows installer. After install, it records the install folder's UserInterface.exe
 * under the machine-wide Run key. Before uninstall, it stops the UI, uninstalls the service,
 * deletes the Data.mdb database, removes a firewall rule and deletes that Run value. The Run value
 * "Power2.0" is the state the two phases share: the uninstall steps read it back to find the
 * install folder, and fall back to C:\Program Files\Power2.0 when it can't be read. Shell work
 * goes through hidden cmd.exe processes that are fed commands on standard input.
 */
using System;
using System.Configuration.Install;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;


namespace InstallClass
{
    /// <summary>
    /// RunInstaller(true) lets installutil and setup projects find and run this installer class.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private IContainer components = null;

        public Installer1()
        {
            InitializeComponent();
            // The handlers are attached in the constructor, so every instance the install tooling
            // creates runs them.
            this.BeforeUninstall += new InstallEventHandler(Installer1_BeforeUninstall);
            this.AfterInstall+=new InstallEventHandler(Installer1_AfterInstall);
        }

        private void Installer1_BeforeUninstall(object sender, InstallEventArgs e)
        {
            // Step 1 closes the UI. Step 2 does all the remaining work and sets 3, which ends the
            // loop, so each case runs once and in that order.
            int _State = 1;
            while (_State < 3)
            {
                switch (_State)
                {
                    case 1:
                        //首先杀掉UI进程,以免不能删除文件夹
                        CloseUI();
                        // Gives the closed or killed UI time to exit before its folder's files are
                        // touched.
                        Thread.Sleep(2000);
                        _State = 2;
                        break;
                    case 2:
                        //关闭并卸载服务
                        UninstallService();
                        //删除Data数据库
                        string folder;
                        try
                        {
                            // The Run value holds the UI's full path, such as C:\Program
                            // Files\Power2.0\UserInterface.exe. Cutting at the last backslash
                            // leaves the install folder, C:\Program Files\Power2.0.
                            RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\microsoft\windows\currentversion\Run");
                            var str = (string)(reg.GetValue("Power2.0"));
                            reg.Close();
                            int lastBackslash = str.LastIndexOf(@"\");
                            folder = str.Substring(0, lastBackslash);
                        }
                        catch
                        {
                            // A missing key or value, or a value with no backslash, lands here and
                            // uses the default folder.
                            folder = @"C:\Program Files\Power2.0";
                        }
                        // This retries every second while the file is in use, because the service
                        // may still hold it open. File.Delete does not throw for a missing file, and
                        // a missing folder holds none, so an absent database ends the loop; any other
                        // error, such as denied access, ends the uninstall.
                        while (true)
                        {
                            try
                            {
                                // This must come after UninstallService so the service no longer has
                                // the database open.
                                File.Delete(folder + @"\Data.mdb");
                                break;
                            }
                            catch (DirectoryNotFoundException)
                            {
                                break;
                            }
                            catch (IOException)
                            {
                                Thread.Sleep(1000);
                            }
                        }
                        //关闭防火墙设置
                        System.Diagnostics.Process closeFirePort = new System.Diagnostics.Process();
                        closeFirePort.StartInfo.FileName = "cmd.exe";
                        closeFirePort.StartInfo.UseShellExecute = false;
                        closeFirePort.StartInfo.RedirectStandardInput = true;//重定向标准输入
                        closeFirePort.StartInfo.RedirectStandardOutput = true;//重定向标准输出
                        closeFirePort.StartInfo.RedirectStandardError = true;//重定向错误输出
                        closeFirePort.StartInfo.CreateNoWindow = true;
                        closeFirePort.Start();
                        // The firewall rule is deleted by its name, Power2Service.
                        closeFirePort.StandardInput.WriteLine("netsh advfirewall firewall delete rule name = Power2Service");
                        closeFirePort.StandardInput.WriteLine("exit");
                        // ReadToEnd returns only once cmd exits after "exit", so the rule is gone
                        // before the Run value is removed.
                        closeFirePort.StandardOutput.ReadToEnd();
                        closeFirePort.Close();
                        //删除开机启动项
                        RemoveReg();
                        _State = 3;
                        break;
                }
            }
        }

        private void Installer1_AfterInstall(object sender, InstallEventArgs e)
        {
            //获取当前路径
            var path = Context.Parameters["assemblypath"];
            // Takes the folder of the installed assembly, e.g. D:\App\InstallClass.dll gives
            // D:\App; the UI executable is expected beside it.
            var pathDir = path.Substring(0, path.LastIndexOf('\\'));
            // Opening with true makes the key writable so SetValue can store the path.
            RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            reg.SetValue("Power2.0", pathDir + @"\UserInterface.exe");
            reg.Close();
        }

        //杀掉UI进程
        private void CloseUI()
        {
            try
            {
                Process[] myproc = Process.GetProcessesByName("UserInterface");
                //得到所有打开的UI.EXE进程
                if (myproc.Length > 0)
                {
                    //如果打开UI.EXE进程的话
                    Process myProcTrue = myproc[0];
                    // CloseMainWindow asks the UI to close, then Kill ends it at once. Only the
                    // first matching process is handled.
                    myProcTrue.CloseMainWindow();
                    myProcTrue.Kill();
                }
            }
            catch (Exception e3)
            {
                throw e3;
            }
            finally
            {
            }
        }

        private void RemoveReg()
        {
            RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            // Passing false means an already-missing value does not throw.
            reg.DeleteValue("Power2.0", false);
            reg.Close();
        }

        private void UninstallService()
        {
            System.Diagnostics.Process closeProcess = new System.Diagnostics.Process();
            closeProcess.StartInfo.FileName = "cmd.exe";
            closeProcess.StartInfo.UseShellExecute = false;
            closeProcess.StartInfo.RedirectStandardInput = true;//重定向标准输入
            closeProcess.StartInfo.RedirectStandardOutput = true;//重定向标准输出
            closeProcess.StartInfo.RedirectStandardError = true;//重定向错误输出
            closeProcess.StartInfo.CreateNoWindow = true;
            //获取程序路径
            string path;
            try
            {
                RegistryKey reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\microsoft\windows\currentversion\Run");
                var str = (string)(reg.GetValue("Power2.0"));
                reg.Close();
                int lastBackslash = str.LastIndexOf(@"\");
                path = str.Substring(0, lastBackslash);
            }
            catch
            {
                path = @"C:\Program Files\Power2.0";
            }

            // Takes the drive letter with a colon, e.g. D:\Power2.0 gives "D:".
            string drive = path.Substring(0, 1) + ":";
            closeProcess.Start();
            if (drive != "c" && drive != "C")
            {
                // cd alone does not change cmd's current drive, so the drive is switched first
                // with this line.
                closeProcess.StandardInput.WriteLine(drive);
            }
            closeProcess.StandardInput.WriteLine("cd \"" + path + "\"");
            // Relies on cmd finding installutil and runs it in the install folder to uninstall the
            // service assembly.
            closeProcess.StandardInput.WriteLine("installutil -u Power2service.exe");

            closeProcess.StandardInput.WriteLine("exit");
            // Blocks until cmd exits, so the service is uninstalled before the caller deletes the
            // database.
            closeProcess.StandardOutput.ReadToEnd();
            closeProcess.Close();
        }

        /// <summary>
        /// Releases the container created in InitializeComponent, then lets the base Installer
        /// dispose its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
