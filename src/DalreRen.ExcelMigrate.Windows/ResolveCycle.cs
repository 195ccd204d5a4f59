/*
 * Breaks a reference cycle by running RelinkAndUpload with no listed dependencies, a list that
 * only changes the count shown in Describe.
 */
using Microsoft.Graph;
using Microsoft.Office.Interop.Excel;

namespace DalreRen.ExcelMigrate.Windows;

public record ResolveCycle(string Path) : IClientOperation
{
    public string Describe(ScanContext ctx)
    {
        return "break reference cycle in " + Path + " -> " + ctx.SourceToTargetPath(Path);
    }


    public async Task Perform(GraphServiceClient client, Workbooks excel, OperationContext ctx)
    {
        await new RelinkAndUpload(Path, Array.Empty<string>()).Perform(client, excel, ctx);
    }
}
