using DalreRen.ExcelMigrate.Windows;
using Xunit;

namespace DalreRen.ExcelMigrate.Tests;

public class CoreTests
{
    [Fact]
    public void CommonRootStopsAtTheLastWholeFolderAndTargetsAreRelativeToIt()
    {
        // "/data/ab" is also the first characters of "/data/abc", but it is not a folder of that
        // path, so the root has to stop at "/data/".
        var roots = Utils.GetCommonRoot(["/data/ab/x/1.xlsx", "/data/abc/2.xlsx", "/data/ab/3.xlsx"]);

        Assert.Equal("/data/", roots["/"]);
        Assert.Equal("ab/x/1.xlsx", new ScanContext(roots).SourceToTargetPath("/data/ab/x/1.xlsx"));
        // With a target folder given, each path relative to the root goes under it:
        // "/data/abc/2.xlsx" becomes "Out/abc/2.xlsx".
        Assert.Equal("Out/abc/2.xlsx", new ScanContext(roots, "Out").SourceToTargetPath("/data/abc/2.xlsx"));
    }

    [Fact]
    public void A_RelinkWaitsForTheRelinkOfWhatItReferences()
    {
        // roots b and a, a -> b -> c: a is met after b in the first pass, so it must wait for a second one
        var c = new PhysicalFileNode("/c.xlsx");
        var b = new PhysicalFileNode("/b.xlsx") { References = [c] };
        var a = new PhysicalFileNode("/a.xlsx") { References = [new RefNode(b)] };

        var ops = ExcelMapBuilder.CreateOperationSequence([b, a]);

        Assert.Equal(["upload independent file /c.xlsx -> c.xlsx", "fix 1 reference and upload file /b.xlsx -> b.xlsx", "fix 1 reference and upload file /a.xlsx -> a.xlsx"],
            ops.Select(o => o.Describe(new ScanContext(new() { ["/"] = "/" }))));
    }
}
