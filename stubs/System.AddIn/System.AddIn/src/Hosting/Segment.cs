// Part of the System.AddIn stand-in: one pipeline segment or add-in as the store files record it, and the reading and writing of those files.
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.AddIn.Hosting
{
    internal class Segment
    {
        internal const string PipelineStoreName = "PipelineSegments.store";
        internal const string AddInsStoreName = "AddIns.store";
        internal static readonly string[] SegmentFolders = { "Contracts", "AddInViews", "AddInSideAdapters", "HostSideAdapters" };

        private static readonly List<string> probeFolders = new List<string>();

        public string Kind;
        public string AssemblyPath;
        public string TypeName;
        public string Name;
        /// <summary>Parameter types of the one-parameter constructors (adapters).</summary>
        public string[] Parameters = new string[0];
        /// <summary>Base classes and interfaces of the type.</summary>
        public string[] Bases = new string[0];

        static Segment()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromProbeFolders;
        }

        /// <summary>Finds the segments marked by the attributes in the assemblies of one folder.</summary>
        internal static List<Segment> Scan(string folder, string storeFolder, List<string> warnings)
        {
            var found = new List<Segment>();
            AddProbeFolder(folder);

            foreach (var path in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    var assembly = Load(path);

                    if (!assembly.GetReferencedAssemblies().Any(x => x.Name == "System.AddIn" || x.Name == "System.AddIn.Contract"))
                    {
                        continue;
                    }

                    foreach (var type in LoadableTypes(assembly, warnings))
                    {
                        var kind = type.IsDefined(typeof(AddInAttribute), false) ? "AddIn"
                            : type.IsDefined(typeof(AddInContractAttribute), false) ? "Contract"
                            : type.IsDefined(typeof(AddInBaseAttribute), false) ? "AddInBase"
                            : type.IsDefined(typeof(AddInAdapterAttribute), false) ? "AddInAdapter"
                            : type.IsDefined(typeof(HostAdapterAttribute), false) ? "HostAdapter"
                            : null;

                        if (kind == null)
                        {
                            continue;
                        }

                        found.Add(new Segment
                        {
                            Kind = kind,
                            AssemblyPath = MakeRelative(storeFolder, path),
                            TypeName = type.FullName,
                            Name = type.GetCustomAttribute<AddInAttribute>()?.Name ?? "",
                            Parameters = type.GetConstructors().Select(c => c.GetParameters()).Where(p => p.Length == 1).Select(p => p[0].ParameterType.FullName).ToArray(),
                            Bases = BasesOf(type).ToArray()
                        });
                    }
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException || e is TypeLoadException || e is FileNotFoundException)
                {
                    warnings.Add(path + ": " + e.Message);
                }
            }

            return found;
        }

        /// <summary>
        /// The store is tab-separated text, one segment per line, unlike the binary store files
        /// System.AddIn writes, so neither can read the other's.
        /// </summary>
        internal static void Write(string storePath, IEnumerable<Segment> segments)
        {
            File.WriteAllLines(storePath, segments.Select(s => string.Join("\t", s.Kind, s.AssemblyPath, s.TypeName, s.Name, string.Join(";", s.Parameters), string.Join(";", s.Bases))));
        }

        internal static List<Segment> Read(string storePath)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(storePath));

            return File.ReadAllLines(storePath).Where(l => l.Length > 0).Select(l => l.Split('\t')).Select(f => new Segment
            {
                Kind = f[0],
                AssemblyPath = Path.GetFullPath(Path.Combine(folder, f[1])),
                TypeName = f[2],
                Name = f[3],
                Parameters = f[4].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries),
                Bases = f[5].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            }).ToList();
        }

        internal Type LoadType()
        {
            AddProbeFolder(Path.GetDirectoryName(AssemblyPath));
            return Load(AssemblyPath).GetType(TypeName, true);
        }

        internal static void AddProbeFolder(string folder)
        {
            lock (probeFolders)
            {
                if (!probeFolders.Contains(folder))
                {
                    probeFolders.Add(folder);
                }
            }
        }

        /// <summary>
        /// One copy of an assembly per name: a pipeline folder may hold copies of another
        /// segment's assembly, and two loaded copies would make two distinct types.
        /// </summary>
        private static Assembly Load(string path)
        {
            var name = AssemblyName.GetAssemblyName(path).Name;
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly, List<string> warnings)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types whose base lies in an assembly not found here (a WPF view under Mono) are
                // left out; the others are still searched.
                warnings.AddRange(e.LoaderExceptions.Where(x => x != null).Select(x => assembly.GetName().Name + ": " + x.Message).Distinct());
                return e.Types.Where(t => t != null);
            }
        }

        private static IEnumerable<string> BasesOf(Type type)
        {
            for (var baseType = type.BaseType; baseType != null && baseType != typeof(object); baseType = baseType.BaseType)
            {
                yield return baseType.FullName;
            }

            foreach (var face in type.GetInterfaces())
            {
                yield return face.FullName;
            }
        }

        private static string MakeRelative(string folder, string path)
        {
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var full = Path.GetFullPath(path);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full.Substring(root.Length) : full;
        }

        private static Assembly ResolveFromProbeFolders(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name).Name;
            string[] folders;
            lock (probeFolders)
            {
                folders = probeFolders.ToArray();
            }

            var path = folders.Select(f => Path.Combine(f, name + ".dll")).FirstOrDefault(File.Exists);
            return path == null ? null : Load(path);
        }
    }
}
