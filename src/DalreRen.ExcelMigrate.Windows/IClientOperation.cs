/*
 * Describes a migration step as text and carries it out against Graph and Excel.
 */
using Microsoft.Graph;

namespace DalreRen.ExcelMigrate.Windows;

public interface IClientOperation
{
    string Describe(ScanContext ctx);
    Task Perform(GraphServiceClient client, Microsoft.Office.Interop.Excel.Workbooks excel, OperationContext ctx);
}
