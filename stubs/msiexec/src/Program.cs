// Stand-in for Windows Installer's msiexec.exe. Knows "/x <ProductCode>" (uninstall: the product leaves the
// installed-products list file, see stubs/System.Management/src/InstalledProducts.cs) and "/l*v <file>" (log);
// /qn and /norestart need nothing here. Exit codes as msiexec's: 0 done, 1605 product not installed, 1639 bad command line.
using System;
using System.IO;
using System.Linq;
using System.Management;

namespace Msiexec
{
    class Program
    {
        static int Main(string[] args)
        {
            string productCode = null, logPath = null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i].Equals("/x", StringComparison.OrdinalIgnoreCase))
                {
                    productCode = args[++i];
                }
                else if (args[i].StartsWith("/l", StringComparison.OrdinalIgnoreCase))
                {
                    // Every /l switch, whatever its letters, gives the same log, while msiexec's
                    // letters choose what gets logged.
                    logPath = args[++i];
                }
            }

            using (var log = logPath == null ? TextWriter.Null : File.CreateText(logPath))
            {
                log.WriteLine("=== Logging started: " + DateTime.Now + " ===");
                log.WriteLine("Command line: " + string.Join(" ", args));
                int result;
                if (productCode == null)
                {
                    log.WriteLine("No product given (/x <ProductCode>).");
                    result = 1639;
                }
                else
                {
                    var products = InstalledProducts.Read();
                    var removed = products.Where(p => p[0].Equals(productCode, StringComparison.OrdinalIgnoreCase)).ToList();
                    if (removed.Count == 0)
                    {
                        log.WriteLine("Product " + productCode + " is not installed (list: " + InstalledProducts.ListPath + ").");
                        result = 1605;
                    }
                    else
                    {
                        InstalledProducts.Write(products.Except(removed));
                        log.WriteLine("Product " + productCode + " (" + removed[0][1] + ") removed from " + InstalledProducts.ListPath + ".");
                        result = 0;
                    }
                }
                log.WriteLine("=== Logging stopped: " + DateTime.Now + " === exit code " + result);
                return result;
            }
        }
    }
}
