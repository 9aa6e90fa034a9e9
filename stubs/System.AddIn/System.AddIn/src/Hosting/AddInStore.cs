// Stand-in for System.AddIn.Hosting.AddInStore: Update/UpdateAddIns write the store files from the segments' attributes,
// FindAddIns reads them and joins add-in -> add-in view -> add-in adapter -> contract -> host adapter -> host view by constructor.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace System.AddIn.Hosting
{
    public static class AddInStore
    {
        public static string[] Update(string pipelineRootFolderPath)
        {
            var warnings = new List<string>();
            var segments = new List<Segment>();

            foreach (var folder in Segment.SegmentFolders)
            {
                segments.AddRange(Segment.Scan(Path.Combine(pipelineRootFolderPath, folder), pipelineRootFolderPath, warnings));
            }

            Segment.Write(Path.Combine(pipelineRootFolderPath, Segment.PipelineStoreName), segments);
            warnings.AddRange(UpdateAddIns(Path.Combine(pipelineRootFolderPath, "AddIns")));
            return warnings.ToArray();
        }

        public static string[] UpdateAddIns(string addInsFolderPath)
        {
            var warnings = new List<string>();
            var addIns = Directory.GetDirectories(addInsFolderPath)
                .SelectMany(folder => Segment.Scan(folder, addInsFolderPath, warnings))
                .Where(s => s.Kind == "AddIn");

            Segment.Write(Path.Combine(addInsFolderPath, Segment.AddInsStoreName), addIns);
            return warnings.ToArray();
        }

        public static Collection<AddInToken> FindAddIns(Type hostViewOfAddIn, string pipelineRootFolderPath, params string[] addInFolderPaths)
        {
            var segments = Segment.Read(Path.Combine(pipelineRootFolderPath, Segment.PipelineStoreName));
            var addIns = new[] { Path.Combine(pipelineRootFolderPath, "AddIns") }.Concat(addInFolderPaths ?? new string[0])
                .SelectMany(folder => Segment.Read(Path.Combine(folder, Segment.AddInsStoreName)));
            var views = segments.Where(s => s.Kind == "AddInBase").ToList();
            var contracts = segments.Where(s => s.Kind == "Contract").ToList();
            var tokens = new Collection<AddInToken>();

            foreach (var addIn in addIns)
            {
                var chain =
                    (from view in views
                     where addIn.Bases.Contains(view.TypeName)
                     from addInAdapter in segments
                     where addInAdapter.Kind == "AddInAdapter" && addInAdapter.Parameters.Contains(view.TypeName)
                     from contract in contracts
                     where addInAdapter.Bases.Contains(contract.TypeName)
                     from hostAdapter in segments
                     where hostAdapter.Kind == "HostAdapter" && hostAdapter.Parameters.Contains(contract.TypeName) && hostAdapter.Bases.Contains(hostViewOfAddIn.FullName)
                     select new AddInToken(addIn, view, addInAdapter, contract, hostAdapter)).FirstOrDefault();

                if (chain != null)
                {
                    tokens.Add(chain);
                }
            }

            return tokens;
        }
    }
}
