namespace DalreRen.ExcelMigrate;

public static class Utils
{
    /// <summary>
    /// For each path root, finds the deepest directory holding every path on it, ending in a
    /// separator. For example, /t/x/a.xlsx and /t/x/sub/c.xlsx give /t/x/.
    /// </summary>
    public static Dictionary<string, string> GetCommonRoot(IEnumerable<string> rawPaths) {
        // Key: drive letter, Value: All paths on that drive
        var drivesToPaths = new Dictionary<string, List<string>>();

        foreach (string p in rawPaths)
        {
            var drive = Path.GetPathRoot(p) ?? throw new Exception("path not rooted");
            if (!drivesToPaths.TryGetValue(drive, out var list))
            {
                list = [];
                drivesToPaths.Add(drive, list);
            }
            list.Add(p);
        }
        var result = new Dictionary<string, string>();
        foreach (var (drive, paths) in drivesToPaths)
        {
            var firstPath = paths.First();
            // Candidate segments come from the first path only; the other paths can only cut the
            // prefix shorter.
            var segments = Path.GetDirectoryName(Path.GetRelativePath(drive, firstPath)).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);

            // ends in / or \, so append for testing
            var curPath = (Path.EndsInDirectorySeparator(drive) ? drive : drive+Path.DirectorySeparatorChar);
            foreach (var seg in segments) {
                // The trailing separator makes IsBaseOf match whole directories, not name
                // prefixes.
                var test = curPath + seg +Path.DirectorySeparatorChar;
                var testUri = new Uri(test);
                if (paths.Any(p => !testUri.IsBaseOf(new Uri(p)))) 
                {
                    break;
                }
                curPath = test;
            }
            result.Add(drive, curPath);
        }

        return result;
    }
}

public interface IMapNode
{
    string GetPath();// the path the file is referenced as
    IEnumerable<IMapNode> GetReferences();// returns all the IMapNodes this one references, such as other PhysicalFileNodes or RefNodes
    bool IsStrong(); // PhysicalFileNodes are strong, RefNodes are weak
}
