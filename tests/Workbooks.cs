/*
 * Make writes a minimal workbook with one sheet. For each link, it adds an ExternalWorkbookPart
 * holding an externalLinkPath relationship, an ExternalLink naming that relationship, and an
 * ExternalReference to the part in the workbook. Links reads those relationship targets back
 * exactly as stored, which is what the tests compare.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DalreRen.ExcelMigrate.Tests;

// Makes the test workbooks: one empty sheet and an external link to each target (a path, relative or absolute, or a web address).
public static class Workbooks
{
    private const string LinkPathType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath";

    public static void Make(string path, params string[] links)
    {
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path)!);
        using var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
        var workbook = document.AddWorkbookPart();
        var sheet = workbook.AddNewPart<WorksheetPart>();
        sheet.Worksheet = new Worksheet(new SheetData());
        var references = new ExternalReferences();
        foreach (var link in links)
        {
            var part = workbook.AddNewPart<ExternalWorkbookPart>();
            // RelativeOrAbsolute keeps a relative target such as "b.xlsx" relative inside the
            // file.
            var relationship = part.AddExternalRelationship(LinkPathType, new Uri(link, UriKind.RelativeOrAbsolute));
            part.ExternalLink = new ExternalLink(new ExternalBook { Id = relationship.Id });
            references.Append(new ExternalReference { Id = workbook.GetIdOfPart(part) });
        }
        workbook.Workbook = new Workbook(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Sheet1" }), references);
    }

    public static List<string> Links(string path)
    {
        using var document = SpreadsheetDocument.Open(path, false);
        // OriginalString returns each target as written, not resolved against any folder.
        return document.WorkbookPart!.ExternalWorkbookParts.SelectMany(p => p.ExternalRelationships).Select(r => r.Uri.OriginalString).ToList();
    }
}
