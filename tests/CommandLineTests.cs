/*
 * Drives the console program end to end. MakeFiles builds a temp folder of linked workbooks, and
 * Run swaps the console's input and output, calls Main and returns the printed text with "\n" line
 * endings. The tests check the dependency map, the operation order and the links written into
 * uploaded copies, using a GraphStubServer selected through EXCELMIGRATE_GRAPH_URL. Parallel runs
 * are disabled because Console.SetOut, Console.SetIn and environment variables are process-wide.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalreRen.ExcelMigrate.Tests;

public class CommandLineTests
{
    // a -> b -> sub/c, a -> notes (no workbook), d <-> e, d -> sub/c, e -> missing
    public static string MakeFiles()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        Workbooks.Make(Path.Combine(dir, "a.xlsx"), "b.xlsx", "notes.xlsx");
        Workbooks.Make(Path.Combine(dir, "b.xlsx"), "sub/c.xlsx");
        Workbooks.Make(Path.Combine(dir, "sub", "c.xlsx"));
        // d links to sub/c by absolute path, while every other link is relative to the linking
        // file's folder.
        Workbooks.Make(Path.Combine(dir, "d.xlsx"), "e.xlsx", Path.Combine(dir, "sub", "c.xlsx"));
        Workbooks.Make(Path.Combine(dir, "e.xlsx"), "d.xlsx", "missing.xlsx");
        // This is plain text under a workbook name, so the scan cannot open it and reports the
        // password message asserted below.
        File.WriteAllText(Path.Combine(dir, "notes.xlsx"), "not a workbook");
        return dir;
    }

    private static string Run(string input, params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetIn(new StringReader(input));
        // Main is async and is blocked on here, so all output is written before it is read back.
        Windows.Program.Main(args).GetAwaiter().GetResult();
        return output.ToString().ReplaceLineEndings("\n");
    }

    [Fact]
    public void DryRunPrintsMapAndOperationsInDependencyOrder()
    {
        var dir = MakeFiles();
        var output = Run("", "--dry-run", "--output", "Archive/", Path.Combine(dir, "a.xlsx"), Path.Combine(dir, "d.xlsx"));

        Assert.Contains($"{dir}/notes.xlsx: file might be password protected, cannot determine dependencies", output);
        Assert.Contains($"file in path '{dir}/missing.xlsx' doesn't exist", output);
        // The six files are a, b, sub/c, notes, d and e; missing.xlsx is reported but not counted.
        Assert.Contains("Found 6 unique files\nCommon roots: " + dir + "/\n", output);
        // A bracketed entry is a file already shown higher in the tree: d under e closes the d/e
        // cycle, and sub/c under d was listed under b.
        Assert.Contains("| a.xlsx\n    | b.xlsx\n        | sub/c.xlsx\n    | notes.xlsx\n| d.xlsx\n    | e.xlsx\n        | [d.xlsx]\n    | [sub/c.xlsx]\n", output);
        // Files without workbook references come first, then b after sub/c, then a after b and
        // notes; d and e reference each other, so each gets a cycle break instead.
        Assert.EndsWith(string.Join("\n",
            "Operation list:",
            $"upload independent file {dir}/sub/c.xlsx -> Archive/sub/c.xlsx",
            $"upload independent file {dir}/notes.xlsx -> Archive/notes.xlsx",
            $"fix 1 reference and upload file {dir}/b.xlsx -> Archive/b.xlsx",
            $"fix 2 references and upload file {dir}/a.xlsx -> Archive/a.xlsx",
            $"break reference cycle in {dir}/e.xlsx -> Archive/e.xlsx",
            $"break reference cycle in {dir}/d.xlsx -> Archive/d.xlsx\n"), output);
    }

    [Fact]
    public void MissingFileStopsBeforeTheScan()
    {
        var dir = MakeFiles();
        var output = Run("", "--dry-run", Path.Combine(dir, "a.xlsx"), Path.Combine(dir, "none.xlsx"));

        Assert.Equal($"File '{dir}/none.xlsx' not found\n", output);
    }

    [Fact]
    public void MigrationUploadsEveryWorkbookWithLinksIntoTheChannel()
    {
        using var graph = new GraphStubServer();
        Environment.SetEnvironmentVariable("EXCELMIGRATE_GRAPH_URL", graph.Url);
        var dir = MakeFiles();

        // The test expects the team prompt to repeat for "x" and "7" and accept "2" (Sales), then
        // the channel prompt to repeat for "0" and accept "2" (Reports).
        var output = Run("x\n7\n2\n0\n2\n", "--output", "My Archive", Path.Combine(dir, "a.xlsx"), Path.Combine(dir, "d.xlsx"));

        Assert.Contains("Connected as Test User", output);
        Assert.Contains("1. Finance\n2. Sales\nPick a number: Pick a number: Pick a number: Select a channel:\n1. General\n2. Reports\nPick a number: Pick a number: upload", output);
        Assert.Contains($"break reference cycle in {dir}/d.xlsx -> My Archive/d.xlsx", output);
        // graph.Url ends in /v1.0, so this yields the folder URL of team t2, channel c2, with the
        // space in "My Archive" escaped as %20.
        var web = graph.Url.Replace("/v1.0", "/sites/t2/c2/My%20Archive/");
        string Uploaded(string path) => graph.Uploaded("t2", "c2", "My Archive/" + path);
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "notes.xlsx")), File.ReadAllBytes(Uploaded("notes.xlsx")));
        Assert.Empty(Workbooks.Links(Uploaded("sub/c.xlsx")));
        Assert.Equal([web + "b.xlsx", web + "notes.xlsx"], Workbooks.Links(Uploaded("a.xlsx")));
        Assert.Equal([web + "sub/c.xlsx"], Workbooks.Links(Uploaded("b.xlsx")));
        Assert.Equal([web + "e.xlsx", web + "sub/c.xlsx"], Workbooks.Links(Uploaded("d.xlsx")));
        // missing.xlsx was never uploaded, so its link keeps its original relative form.
        Assert.Equal([web + "d.xlsx", "missing.xlsx"], Workbooks.Links(Uploaded("e.xlsx")));
        // The source workbook is unchanged; only uploaded copies carry the new links.
        Assert.Equal(["b.xlsx", "notes.xlsx"], Workbooks.Links(Path.Combine(dir, "a.xlsx")));
    }
}
