/*
 * Uninstalls the first installed product whose name contains "Dokan Library" and logs each step to
 * a fresh file in the temp folder. Products come from a WMI query, and the match's product code
 * goes to msiexec for a silent uninstall. Only after msiexec exits is DeleteFlag removed from the
 * dokan1 service key. Any exception is written to the same log instead of ending the program with
 * an error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;


namespace RemovedInstalledDokan
{
    class Program
    {
        static void Main(string[] args)
        {
            string logPath = Path.Combine(Path.GetTempPath(), "RemovedInstalledDokan.log");

            // Either branch leaves no old content, because AppendText below recreates a deleted
            // file, so each run's log starts empty.
            if (!File.Exists(logPath))
            {
                File.Create(logPath).Dispose();
            }
            else
            {
                File.Delete(logPath);
            }

            using (StreamWriter w = File.AppendText(logPath))
            {
                try
                {
                    w.WriteLine(DateTime.Now.ToString() + " get information about Dokan Library app...");
                    // Win32_Product lists products installed through Windows Installer, so only
                    // MSI-based installs are found.
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product");
                    foreach (ManagementObject managementObject in searcher.Get().OfType<ManagementObject>())
                    {
                        if (managementObject["Name"].ToString().Contains("Dokan Library"))
                        {
                            // IdentifyingNumber holds the product code that msiexec /x accepts.
                            string productCode = managementObject["IdentifyingNumber"].ToString();

                            w.WriteLine(DateTime.Now.ToString() + " application installed. ProductCode: " + productCode);
                            // Write, not WriteLine, so the next message continues on the same log
                            // line.
                            w.Write(DateTime.Now.ToString() + " removing application...");

                            string msiLogPath = Path.Combine(Path.GetTempPath(), "RemovedDokanMSI.log");
                            if (!File.Exists(msiLogPath))
                            {
                                File.Create(msiLogPath).Dispose();
                            }
                            else
                            {
                                File.Delete(msiLogPath);
                            }

                            // /qn hides all UI, /norestart suppresses a reboot, and /l*v writes a
                            // verbose log, quoted because the temp path may contain spaces.
                            string arguments = "/x " + productCode + " /qn /norestart /l*v \"" + msiLogPath + "\"";
                            var pr = new Process
                            {
                                StartInfo = {
                                    FileName = "msiexec.exe",
                                    Arguments = arguments,
                                    UseShellExecute = true
                                }
                            };
                            pr.Start();
                            // Blocks until msiexec exits, so the registry step runs only after the
                            // uninstall finishes.
                            pr.WaitForExit();

                            w.Write(DateTime.Now.ToString() + " removing registry value to be install new version without reboot machine...");
                            string key_path = (@"SYSTEM\ControlSet001\Services\dokan1");
                            using (var deleteFlegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key_path, true))
                            {
                                if (deleteFlegKey != null)
                                {
                                    // Passing false ignores a missing DeleteFlag value instead of
                                    // throwing.
                                    deleteFlegKey.DeleteValue("DeleteFlag", false);
                                    w.WriteLine(DateTime.Now.ToString() + " value of DeleteFlag removed...");
                                }
                                else
                                {
                                    w.WriteLine(DateTime.Now.ToString() + " not found registry value...");
                                }
                            }
                            // Stops after the first match, so any later matching products stay
                            // installed.
                            break;
                        }
                    }
                    w.WriteLine(DateTime.Now.ToString() + " done!");
                }
                catch (Exception ex)
                {
                    w.WriteLine(DateTime.Now.ToString() + " Error: " + ex?.ToString());
                }
            }
        }
    }
}
