using Microsoft.Graph.Models;

namespace DalreRen.ExcelMigrate;


// OperationContext example, Sharepoint and Scan stuff combined
public record OperationContext(ScanContext Scan, SharepointContext Sharepoint, string? ShadowFName = null) 
{
    public string SourceToWebPath(string sourcePath) {
        return Sharepoint.ParentWebUrl+"/"+Scan.SourceToTargetPath(sourcePath);
    }
}
