/*
 * Runs the built RemovedInstalledDokan executable under mono in a per-test temp folder and checks
 * its effect on a product-list file and a registry value. Run writes the list, sets DeleteFlag to
 * 1 under the dokan service key, and starts the tool with TMPDIR, the product-list variable and
 * PATH pointing at folders the test controls. It then waits for the tool and returns its log. A
 * listed Dokan Library bundle must leave the list and lose its flag; with no match both stay.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace RemovedInstalledDokan.Tests
{
    // Runs the tool under mono with the stand-ins: the installed-products list file, msiexec.exe on PATH
    // (stubs/msiexec/path), and Mono's registry store in a temp folder.
    public class RemovedInstalledDokanTests : IDisposable
    {
        const string DokanKey = @"SYSTEM\ControlSet001\Services\dokan1";
        /// <summary>
        /// A non-matching product line that both tests expect to survive.
        /// </summary>
        const string Other = "{AAAAAAAA-2222-3333-4444-555555555555} Other Product";

        // Mono reads its registry folder once per process, so the tests share one.
        static readonly string RegistryStore = Path.Combine(Path.GetTempPath(), "brasario-registry-" + Guid.NewGuid().ToString("N"));

        static RemovedInstalledDokanTests()
        {
            // Set in the static constructor so it is in place before this process first touches
            // Registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryStore);
        }

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder, which Dispose
        /// deletes.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        string List => Path.Combine(dir, "products.txt");

        public void Dispose() => Directory.Delete(dir, true);

        string Run(params string[] products)
        {
            File.WriteAllLines(List, products);
            using (var key = Registry.LocalMachine.CreateSubKey(DokanKey))
            {
                // Reset before each run, since the registry store is shared by all tests.
                key.SetValue("DeleteFlag", 1);
            }
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Working directory and TMPDIR are both the test folder, where the log is read from
            // afterwards.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "RemovedInstalledDokan.exe") + "\"") { UseShellExecute = false, WorkingDirectory = dir };
            start.EnvironmentVariables["TMPDIR"] = dir;
            start.EnvironmentVariables["BRASARIO_INSTALLED_PRODUCTS"] = List;
            // Prepended so programs in the build's path folder are found before any others.
            start.EnvironmentVariables["PATH"] = Path.Combine(bin, "path") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (var process = Process.Start(start))
            {
                // The exit code is not checked; only the log and the resulting list and registry
                // value are.
                process.WaitForExit();
            }
            return File.ReadAllText(Path.Combine(dir, "RemovedInstalledDokan.log"));
        }

        static object DeleteFlag()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(DokanKey))
            {
                // Returns null once the value is removed; the key itself must still exist, or
                // OpenSubKey returns null and this line throws.
                return key.GetValue("DeleteFlag");
            }
        }

        [Fact]
        public void ListedDokanLibraryIsUninstalledAndItsDeleteFlagRemoved()
        {
            string log = Run("{11111111-2222-3333-4444-555555555555} Dokan Library 1.0.5.1000 Bundle", Other);

            Assert.Equal(new[] { Other }, File.ReadAllLines(List));
            Assert.Null(DeleteFlag());
            Assert.EndsWith("done!", log.TrimEnd());
        }

        [Fact]
        public void NothingMatchingLeavesProductsAndRegistryAlone()
        {
            string log = Run(Other);

            Assert.Equal(new[] { Other }, File.ReadAllLines(List));
            Assert.Equal(1, DeleteFlag());
            // When nothing matches, the log must not report any removal.
            Assert.DoesNotContain("removing", log);
            Assert.EndsWith("done!", log.TrimEnd());
        }
    }
}
