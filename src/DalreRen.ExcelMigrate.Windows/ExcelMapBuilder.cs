/*
 * Builds a dependency graph of workbooks from their Excel links and turns it into an ordered list
 * of upload operations. BuildNode records each file once in a shared dictionary and returns a
 * reference node on any later visit, which stops the recursion on cycles. CreateOperationSequence
 * then schedules files without links first, and schedules each linking file only after everything
 * it links to.
 */
namespace DalreRen.ExcelMigrate.Windows;

public static class ExcelMapBuilder
{
    public static IMapNode BuildNode(string path, Dictionary<string, IMapNode> current, Microsoft.Office.Interop.Excel.Workbooks workbooks)
    {
        // A path already in the dictionary becomes a RefNode instead of being scanned again, even
        // while that path is still being built higher up the recursion.
        if (current.TryGetValue(path, out var ph))
        {
            return new RefNode(ph);
        }

        PhysicalFileNode node = new(path);
        // The node is added before its references are scanned, so a cycle leading back to this
        // file hits the lookup above.
        current.Add(path, node);

        var references = Excel.FindFileReferences(workbooks, path);

        foreach (var dependencyPath in references)
        {
            if (File.Exists(dependencyPath))
            {
                node.References.Add(BuildNode(dependencyPath, current, workbooks));
            }
            else
            {
                Console.WriteLine(path + ": reference '" + dependencyPath + "' doesn't exist");
            }
        }

        return node;
    }

    public static List<IClientOperation> CreateOperationSequence(IEnumerable<IMapNode> tree)
    {
        List<IClientOperation> ops = new();
        HashSet<string> satisfied = new();
        List<IMapNode> flat = new();

        void Walk(IMapNode node)
        {
            // Nodes whose IsStrong is false are skipped, so files reached again through a
            // reference node are not walked a second time.
            if (!node.IsStrong())
            {
                return;
            }

            var children = node.GetReferences();
            // A file with no references is uploaded unchanged at once and counts as satisfied.
            if (!children.Any())
            {
                ops.Add(new SimpleUpload(node.GetPath()));
                satisfied.Add(node.GetPath());
                return;
            }

            flat.Add(node);
            foreach (var child in children)
            {
                Walk(child);
            }
        }

        foreach (var node in tree)
        {
            Walk(node);
        }

        while (flat.Count > 0)
        {
            bool progress = false;
            // Iterating backwards lets RemoveAt(i) run without skipping entries, and a node
            // satisfied earlier in the same sweep can unblock later ones.
            for (int i = flat.Count - 1; i >= 0; i--)
            {
                if (!flat[i].GetReferences().Any(r => !satisfied.Contains(r.GetPath())))
                {
                    progress = true;
                    ops.Add(new RelinkAndUpload(flat[i].GetPath(), flat[i].GetReferences().Select(r => r.GetPath())));
                    satisfied.Add(flat[i].GetPath());
                    flat.RemoveAt(i);
                }
            }

            // No remaining node has all its references satisfied, so each one is on a cycle or
            // waits on one. This pass ignores references whose IsStrong is false. For A linking to
            // B and B linking back to A, if B's reference to A is not strong, B gets ResolveCycle,
            // and A then passes the first check on the next loop.
            if (!progress)
            {
                for (int i = flat.Count - 1; i >= 0; i--)
                {
                    if (!flat[i].GetReferences().Any(r => r.IsStrong() && !satisfied.Contains(r.GetPath())))
                    {
                        progress = true;
                        ops.Add(new ResolveCycle(flat[i].GetPath()));
                        satisfied.Add(flat[i].GetPath());
                        flat.RemoveAt(i);
                    }
                }
            }

            // Neither pass removed anything, so the loop would never end; throwing stops it.
            if (!progress)
            {
                throw new Exception("topology couldn't be resolved");
            }
        }

        return ops;
    }
}
