/*
 * Maps local source file paths onto target paths. The path root is looked up in SourceRoots to
 * strip that root's base folder. With more than one root configured, a sanitised copy of the root
 * is added as an extra folder.
 */
using System.IO;
using System.Text;

namespace DalreRen.ExcelMigrate;

public record ScanContext(Dictionary<string, string> SourceRoots, string? TargetRoot = null) 
{
    public (string, string) GetRelativeToRootPath(string sourcePath) 
    {
        var root = Path.GetPathRoot(sourcePath) ?? throw new ArgumentException("the path is not rooted", nameof(sourcePath));
        SourceRoots.TryGetValue(root, out var resolvedSourceRoot);
        
        // Get the relative path from the resolved root, if any
        var relativePath = !string.IsNullOrEmpty(resolvedSourceRoot) ? Path.GetRelativePath(resolvedSourceRoot, sourcePath) : sourcePath;
        return (relativePath, root);
    }

    public string SourceToTargetPath(string sourcePath) 
    {
        var (relativePath, root) = GetRelativeToRootPath(sourcePath);
        string? targetRelRoot = null;
        if (SourceRoots.Count > 1) {
            targetRelRoot = EncodeRoot(root);
        }
        // Path.Join skips a null part, so with one root the result is TargetRoot plus the relative
        // path.
        return Path.Join(TargetRoot, targetRelRoot, relativePath);
    }

    /// <summary>
    /// Keeps ASCII letters, digits and hyphens, drops colons and separators, and turns anything
    /// else into an underscore: C:\ gives C, and \\srv.x\share gives srv_xshare.
    /// </summary>
    private static string EncodeRoot(string root) {
        var sb = new StringBuilder(root.Length + 10);
        for (var i = 0; i < root.Length; i++){
            var ch = root[i];
            
            if (char.IsAsciiLetterOrDigit(ch) || ch == '-') {
                sb.Append(ch);
            } else if (ch != ':' && ch != Path.DirectorySeparatorChar && ch != Path.AltDirectorySeparatorChar) {
                sb.Append('_');
            }
        }
        return sb.ToString();
    }
}
