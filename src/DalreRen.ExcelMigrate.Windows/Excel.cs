/*
 * Drives a hidden Excel instance through COM interop to read and rewrite links between workbooks.
 * Callers get an application and its Workbooks collection from Instantiate, pass that collection
 * to FindFileReferences or SharepointifyLinks, and finally hand both back to Finalize. Finalize
 * closes the collection before quitting the application, and releases each COM reference. Every
 * workbook opened by the two extension methods is closed and released in a finally block, so only
 * the application and the collection outlive a call.
 */
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace DalreRen.ExcelMigrate.Windows;

public static class Excel
{
    public static Application NewApp()
    {
        // Resolves the COM class from a fixed CLSID and falls back to the interop Application type
        // when the lookup returns null.
        Type? officeType = Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")) ?? typeof(Application);
        Application app = (Application)Activator.CreateInstance(officeType)!;

        // Turns off Excel prompts so that opening, closing and SaveAs2 do not wait on a dialog,
        // for example when saving over an existing file.
        app.DisplayAlerts = false;

        return app;
    }

    public static (Application app, Workbooks workbooks) Instantiate()
    {
        Application app = NewApp();
        Workbooks workbooks = app.Workbooks;
        return (app, workbooks);
    }

    public static void Finalize(Application app, Workbooks workbooks)
    {
        // The Workbooks collection is closed and released before the application quits, because
        // the collection belongs to that application.
        Finalize(workbooks);
        Finalize(app);
    }

    public static void Finalize(Object obj)
    {
        if (obj is Application app)
        {
            app.Quit();
        }
        else if (obj is Workbooks workbooks)
        {
            workbooks.Close();
        }

        // Only real COM wrappers are released, since ReleaseComObject throws for a plain managed
        // object.
        if (Marshal.IsComObject(obj))
        {
            Marshal.ReleaseComObject(obj);
        }
    }

    public static List<string> FindFileReferences(this Workbooks workbooks, string xlsPath)
    {
        List<string> linked = new List<string>();
        Workbook? wb = null;

        try
        {
            try
            {
                // Each Type.Missing leaves an optional Open argument at Excel's default.
                wb = workbooks.Open(xlsPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
            }
            catch (COMException) {
                // A failed open is treated as having no links: the empty list is returned, and the
                // finally block skips closing because wb is still null.
                Console.WriteLine($"{xlsPath}: file might be password protected, cannot determine dependencies");
                return linked;
            }

            // The as-cast turns any result that is not an array into null, so a workbook without
            // links gives an empty list.
            Array? linkList = wb.LinkSources(XlLink.xlExcelLinks) as Array;

            if (linkList != null)
            {
                foreach (var link in linkList)
                {
                    var lk = link as string;
                    if (lk != null)
                    {
                        // Only links to files that exist locally are returned; missing targets are
                        // logged and dropped.
                        if (File.Exists(lk))
                        {
                            linked.Add(lk);
                        }
                        else
                        {
                            Console.WriteLine("file in path '{0}' doesn't exist", lk);
                        }
                    }
                }
            }

            return linked;
        }
        finally
        {
            if (wb != null)
            {
                wb.Close(Type.Missing, Type.Missing, Type.Missing);
                Finalize(wb);
            }
        }
    }

    public static void SharepointifyLinks(this Workbooks workbooks, String inFile, String outFile, OperationContext ctx)
    {
        Workbook wb = workbooks.Open(inFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

        try
        {
            Array? linkList = wb.LinkSources(XlLink.xlExcelLinks) as Array;
            if (linkList != null)
            {
                foreach (var link in linkList)
                {
                    var lk = link as string;
                    // Links to files that are not on disk are left unchanged in the saved copy.
                    if (lk != null && File.Exists(lk))
                    {
                        // Each local source path is mapped to its SharePoint web path, and the
                        // link in the workbook is repointed there.
                        string lnk = ctx.SourceToWebPath(lk);
                        wb.ChangeLink(lk, lnk, XlLinkType.xlLinkTypeExcelLinks);
                    }
                }
            }

            // The modified workbook is written to outFile, and inFile itself is not saved.
            wb.SaveAs2(outFile, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
        }
        finally
        {
            wb.Close(Type.Missing, Type.Missing, Type.Missing);
            Finalize(wb);
        }
    }
}
