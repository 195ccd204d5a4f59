/*
 * Command-line entry that maps the given workbooks and their links, then either prints the plan or
 * uploads the files into a chosen Teams channel. The options are parsed, every input path is
 * checked, and one Excel instance is started and kept for the whole run. The dependency map and
 * the operation list come from ExcelMapBuilder. In a dry run they are printed; otherwise the user
 * picks a team and a channel, and each operation runs in list order against the channel's files
 * folder. Excel is shut down in a finally block whatever happens.
 */
using CommandLine;
using Microsoft.Graph;

namespace DalreRen.ExcelMigrate.Windows;

public class Options
{
    [Option("dry-run", HelpText = "Scan paths without copying to Sharepoint")]
    public bool DryRun { get; set; }

    /// <summary>
    /// Target folder under the upload root; a trailing separator is trimmed before use.
    /// </summary>
    [Option("output", HelpText = "Output directory name")]
    public string? To { get; set; }

    /// <summary>
    /// Positional arguments, with at least one workbook path required.
    /// </summary>
    [Value(0, HelpText = "Files to upload", Required = true, Min = 1)]
    public IEnumerable<string> From { get; set; } = Array.Empty<string>();
}

public class Program
{
    public static async Task Main(string[] args)
    {
        await CommandLine.Parser.Default.ParseArguments<Options>(args)
            .WithParsedAsync(async options =>
            {
                foreach (var path in options.From)
                {
                    // A single missing input ends the run before Excel is started.
                    if (!File.Exists(path))
                    {
                        Console.WriteLine($"File '{path}' not found");
                        return;
                    }
                }

                options.To = options.To != null ? Path.TrimEndingDirectorySeparator(options.To) : null;

                var (excelApp, workbooks) = Excel.Instantiate();

                try
                {
                    Dictionary<string, IMapNode> dict = new();
                    // All inputs share one dictionary, so a file reachable from several inputs is
                    // scanned once and its later appearances become reference nodes.
                    List<IMapNode> tree = options.From.Select(f => ExcelMapBuilder.BuildNode(Path.GetFullPath(f), dict, workbooks)).ToList();

                    var commonRoots = Utils.GetCommonRoot(dict.Keys);

                    Console.WriteLine($"Found {dict.Count} unique files");
                    Console.WriteLine("Common roots: " + string.Join(", ", commonRoots.Values));

                    List<IClientOperation> ops = ExcelMapBuilder.CreateOperationSequence(tree);

                    var scanCtx = new ScanContext(commonRoots, options.To);

                    if (options.DryRun)
                    {
                        // Paths are printed relative to the common root only when there is exactly
                        // one root; otherwise full paths are shown.
                        tree.ForEach(f => PrintMap(f, commonRoots.Count == 1 ? commonRoots.First().Value : null));
                        Console.WriteLine("\r\nOperation list:");
                        ops.ForEach(o => Console.WriteLine(o.Describe(scanCtx)));
                    }
                    else
                    {
                        var client = Client.Connect();
                        Console.WriteLine("Connected as " + ((await client.Me.GetAsync())?.DisplayName ?? "-") + "\r\n");

                        var teams = (await client.Me.JoinedTeams.GetAsync())?.Value;
                        if (teams == null)
                        {
                            throw new Exception("failed to fetch drives");
                        }

                        Console.WriteLine($"Found {teams.Count} teams:");
                        var team = ConsoleUtils.SelectObject(teams, obj => obj.DisplayName ?? obj.Id ?? "unknown team");

                        var teamChannels = await client.Teams[team.Id].Channels.GetAsync();

                        Console.WriteLine("Select a channel:");
                        var channel = ConsoleUtils.SelectObject(teamChannels.Value, ch => ch.DisplayName ?? ch.Id ?? "unknown channel");

                        var fileFolder = await client.Teams[team.Id].Channels[channel.Id].FilesFolder.GetAsync();
                        // The channel's files folder supplies the drive and parent item that
                        // SimpleUpload writes into.
                        var ctx = new OperationContext(scanCtx, SharepointContext.FromDriveItem(fileFolder), null);

                        // Operations run one at a time in list order, so a file's link targets are
                        // uploaded before the file that points to them.
                        foreach (var op in ops)
                        {
                            Console.WriteLine(op.Describe(ctx.Scan));
                            await op.Perform(client, workbooks, ctx);
                        }
                    }
                }
                finally
                {
                    Excel.Finalize(excelApp, workbooks);
                }
            });
    }

    public static void PrintMap(IMapNode root, string? commonRoot, int level = 0)
    {
        for (int i = 0; i < level; i++)
        {
            Console.Write("    ");
        }

        string path = root.GetPath();
        if (!string.IsNullOrEmpty(commonRoot))
        {
            path = Path.GetRelativePath(commonRoot, path);
        }

        // Nodes whose IsStrong is false are printed in brackets and are not expanded, which keeps
        // repeated or cyclic files from recursing.
        if (root.IsStrong())
        {
            Console.WriteLine("| {0}", path);
            foreach (IMapNode r in root.GetReferences())
            {
                PrintMap(r, commonRoot, level + 1);
            }
        }
        else
        {
            Console.WriteLine("| [{0}]", path);
        }
    }
}
