// Stand-in for Windows Installer's product registry: the installed products are the lines of a plain
// list file, "<ProductCode> <Name>" each (e.g. "{65A3A986-3DC3-0101-0000-180719131245} Dokan Library 1.1.0").
// The file is named by BRASARIO_INSTALLED_PRODUCTS, else installed-products.txt in the temp folder.
// The msiexec stand-in shares this file (linked into its build).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    static class InstalledProducts
    {
        public static string ListPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("BRASARIO_INSTALLED_PRODUCTS");
                return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "installed-products.txt") : path;
            }
        }

        // Each entry: [0] product code, [1] name. A missing file means nothing is installed.
        public static List<string[]> Read()
        {
            if (!File.Exists(ListPath))
            {
                return new List<string[]>();
            }
            return File.ReadAllLines(ListPath)
                .Select(l => l.Trim())
                .Where(l => l.Length > 0)
                .Select(l => l.Split(new[] { ' ', '\t' }, 2))
                .Select(p => new[] { p[0], p.Length > 1 ? p[1].Trim() : "" })
                .ToList();
        }

        public static void Write(IEnumerable<string[]> products)
        {
            File.WriteAllLines(ListPath, products.Select(p => p[0] + " " + p[1]));
        }
    }
}
