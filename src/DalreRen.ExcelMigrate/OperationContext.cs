/*
 * Combines scan settings with the SharePoint target to turn a local source path into a web
 * address.
 */
namespace DalreRen.ExcelMigrate;


// Sharepoint and Scan stuff combined
public record OperationContext(ScanContext Scan, SharepointContext Sharepoint, string? ShadowFName = null) 
{
    public string SourceToWebPath(string sourcePath) {
        // Each segment is escaped on its own, so target a\b c.xlsx becomes
        // ParentWebUrl/a/b%20c.xlsx.
        return Sharepoint.ParentWebUrl+"/"+string.Join("/", Scan.SourceToTargetPath(sourcePath).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Select(Uri.EscapeDataString));
    }
}
