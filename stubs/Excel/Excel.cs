// Excel stand-in: Microsoft's Excel interop assembly is not served and no Excel runs here.
// It holds only the members that Excel Migrate calls and does their work on .xlsx/.xlsm files through DocumentFormat.OpenXml.
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;

namespace Microsoft.Office.Interop.Excel;

public enum XlLink { xlExcelLinks = 1 }
public enum XlLinkType { xlLinkTypeExcelLinks = 1 }
public enum XlSaveAsAccessMode { xlNoChange = 1 }

public class Application
{
    /// <summary>
    /// DisplayAlerts is stored but changes nothing in this stub, whereas in Excel false suppresses
    /// prompts.
    /// </summary>
    public bool DisplayAlerts { get; set; } = true;
    public Workbooks Workbooks { get; } = new();

    /// <summary>
    /// Quit here only closes the open workbooks without saving, whereas Excel also ends its own
    /// process.
    /// </summary>
    public void Quit() => Workbooks.Close();
}

public class Workbooks
{
    internal readonly List<Workbook> Opened = [];

    // Throws COMException, as Excel does, for a file it cannot read as a workbook (.xls, password protected, anything else).
    public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword,
        object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter,
        object AddToMru, object Local, object CorruptLoad)
    {
        try
        {
            var workbook = new Workbook(Filename, this);
            Opened.Add(workbook);
            return workbook;
        }
        catch (Exception e)
        {
            throw new COMException($"Excel cannot open '{Filename}': {e.Message}");
        }
    }

    public void Close()
    {
        Opened.ToList().ForEach(wb => wb.Close(Type.Missing, Type.Missing, Type.Missing));
    }
}

public class Workbook
{
    private readonly string folder;
    private readonly SpreadsheetDocument document;
    private readonly Workbooks owner;

    // The file is read into memory, so that changed links reach only the file given to SaveAs2.
    internal Workbook(string path, Workbooks owner)
    {
        this.owner = owner;
        folder = Path.GetDirectoryName(Path.GetFullPath(path))!;
        var stream = new MemoryStream();
        stream.Write(File.ReadAllBytes(path));
        document = SpreadsheetDocument.Open(stream, true);
        _ = document.WorkbookPart ?? throw new InvalidDataException("no workbook part");
    }

    // Full paths (or web addresses) of the linked workbooks, or null where there are none.
    public object? LinkSources(object Type)
    {
        var sources = Links().Select(link => link.Source).Distinct().ToArray();
        return sources.Length == 0 ? null : sources;
    }

    public void ChangeLink(string Name, string NewName, XlLinkType Type)
    {
        foreach (var (part, relationship, source) in Links().ToList().Where(link => link.Source == Name))
        {
            part.DeleteExternalRelationship(relationship);
            part.AddExternalRelationship(relationship.RelationshipType, new Uri(NewName), relationship.Id);
        }
    }

    public void SaveAs2(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended,
        object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage,
        object TextVisualLayout, object Local, object WorkIdentity)
    {
        document.Clone((string)Filename).Dispose();
    }

    public void Close(object SaveChanges, object Filename, object RouteWorkbook)
    {
        owner.Opened.Remove(this);
        document.Dispose();
    }

    private IEnumerable<(ExternalWorkbookPart Part, ExternalRelationship Relationship, string Source)> Links() =>
        document.WorkbookPart!.ExternalWorkbookParts.SelectMany(part => part.ExternalRelationships
            .Where(r => r.RelationshipType.EndsWith("/externalLinkPath"))
            .Select(r => (part, r, SourceOf(r.Uri))));

    // A relative target is resolved against the workbook's folder, a file URI becomes a local path.
    private string SourceOf(Uri target) => target.IsAbsoluteUri
        ? (target.IsFile ? target.LocalPath : target.AbsoluteUri)
        : Path.GetFullPath(Uri.UnescapeDataString(target.OriginalString), folder);
}
