/*
 * Uploads a local file into the SharePoint drive folder given by the operation context, keeping
 * the file's path relative to the common root.
 */
using Microsoft.Graph;
using Microsoft.Office.Interop.Excel;

namespace DalreRen.ExcelMigrate.Windows;

public record SimpleUpload(string Path) : IClientOperation
{
    public string Describe(ScanContext ctx)
    {
        return "upload independent file " + Path + " -> " + ctx.SourceToTargetPath(Path);
    }

    public async Task Perform(GraphServiceClient client, Workbooks excel, OperationContext ctx)
    {
        // When ShadowFName is set, the target comes from it, and Path only names the local file
        // that is read.
        var targetPath = ctx.Scan.SourceToTargetPath(ctx.ShadowFName ?? Path);
        using var source = System.IO.File.OpenRead(Path);
        await client.Drives[ctx.Sharepoint.DriveId].Items[ctx.Sharepoint.ParentId].ItemWithPath(targetPath).Content.PutAsync(source);
    }
}
