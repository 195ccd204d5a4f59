/*
 * Pairs an operation with its scan context, shown as its description.
 */
using DalreRen.ExcelMigrate.Windows;

namespace DalreRen.ExcelMigrate.Tui;

internal record ListElemWrapper(IClientOperation Op, ScanContext Context)
{
    public override string ToString()
    {
        return Op.Describe(Context);
    }
}
