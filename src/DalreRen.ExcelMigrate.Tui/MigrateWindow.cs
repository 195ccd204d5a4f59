/*
 * Lays out the top-level screen: the Azure picker in the top-left quarter, the source file list
 * below it, and an actions pane filling the right half. That pane is given this window, whose
 * public Azure and Sources properties expose both left panes.
 */
using Terminal.Gui;

namespace DalreRen.ExcelMigrate.Tui;

internal class MigrateWindow : Toplevel
{
    private const int VerticalHalf = 50;
    public AzureWindow Azure { get; init; }
    public SourcesWindow Sources { get; init; }

    public MigrateWindow()
    {
        Azure = new()
        {
            X = 0,
            Y = 0,
            Width = Dim.Percent(VerticalHalf),
            Height = Dim.Percent(VerticalHalf),
        };
        Add(Azure);
        Sources = new()
        {
            X = 0,
            Y = Pos.Percent(VerticalHalf),
            Width = Dim.Percent(VerticalHalf),
            Height = Dim.Fill(),
        };
        Add(Sources);
        ActionsWindow actions = new(this)
        {
            X = Pos.Percent(VerticalHalf),
            Y = 0,
            Width = Dim.Fill(),
            Height = Dim.Fill(),
        };
        Add(actions);
    }
}
