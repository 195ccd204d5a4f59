/*
 * Rewrites a workbook's local links to SharePoint paths in a temporary copy, then uploads that
 * copy under the target path of the original file.
 */
namespace DalreRen.ExcelMigrate.Windows;

using Microsoft.Graph;
using Microsoft.Office.Interop.Excel;

public record RelinkAndUpload(string Path, IEnumerable<string> Dependencies) : IClientOperation
{
    public string Describe(ScanContext ctx)
    {
        int count = Dependencies.Count();
        return $"fix {count} reference{(count == 1 ? "" : "s")} and upload file {Path} -> {ctx.SourceToTargetPath(Path)}";
    }

    public async Task Perform(GraphServiceClient client, Workbooks excel, OperationContext ctx)
    {
        var tempPath = System.IO.Path.GetTempFileName();

        Excel.SharepointifyLinks(excel, Path, tempPath, ctx);

        // ShadowFName makes the upload target come from Path, while the uploaded bytes come from
        // the temporary copy.
        await new SimpleUpload(tempPath).Perform(client, excel, ctx with { ShadowFName = Path });

        System.IO.File.Delete(tempPath);
    }
}
