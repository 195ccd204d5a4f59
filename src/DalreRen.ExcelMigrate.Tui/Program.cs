/*
 * Runs MigrateWindow as the top view and shuts Terminal.Gui down even if it throws.
 */
using DalreRen.ExcelMigrate.Tui;
using Terminal.Gui;

internal class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        try
        {
            Application.Run<MigrateWindow>();
        }
        finally
        {
            Application.Shutdown();
        }
    }
}
