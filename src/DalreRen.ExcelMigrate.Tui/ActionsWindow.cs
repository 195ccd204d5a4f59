/*
 * Lists the operations that a scan of the selected Excel files produces, then runs them against
 * the chosen Teams channel's files folder. Redraw rebuilds every child view from the current
 * state. Selecting files discards any scan, while choosing a channel only refreshes the view. The
 * cached Actions tuple pairs the operation list with a ScanContext built from the common root of
 * the scanned paths, and the sync step reuses that context to describe and perform each operation.
 * Each button opens its own Excel app and releases it in a finally block.
 */
using DalreRen.ExcelMigrate.Windows;
using Terminal.Gui;

namespace DalreRen.ExcelMigrate.Tui;

internal class ActionsWindow : FrameView
{
    private MigrateWindow Parent { get; init; }
    private ListView? ActionListElem { get; set; }

    /// <summary>
    /// Null until a scan completes. It is reset to null when the file selection changes or after a
    /// sync run, which hides the sync button again.
    /// </summary>
    private (List<IClientOperation>, ScanContext)? Actions;

    public ActionsWindow(MigrateWindow parent)
    {
        Parent = parent;
        Title = "Actions that will be performed";

        parent.Azure.OnChannelSelected += c => Redraw();
        parent.Sources.OnFilesSelected += f =>
        {
            // Clearing the scan forces a rescan, since the cached operations were built from the
            // previous file set.
            Actions = null;
            Redraw();
        };

        Redraw();
    }

    private void Redraw()
    {
        // Each call starts from an empty frame, so every control and click handler below is
        // created anew.
        RemoveAll();

        var files = Parent.Sources.SelectedFiles;
        var channel = Parent.Azure.SelectedChannel;

        if (files.Any())
        {
            var btn = new Button("Scan files")
            {
                X = 0,
                Y = 0,
                Width = Dim.Fill()
            };
            btn.Clicked += () =>
            {
                if (!files.Any())
                    return;

                var app = Excel.NewApp();
                var workbooks = app.Workbooks;

                try
                {
                    // A single map is shared across all BuildNode calls, and its keys later supply
                    // the paths for the common root.
                    Dictionary<string, IMapNode> dict = [];

                    var nodes = files.Select(f => ExcelMapBuilder.BuildNode(Path.GetFullPath(f), dict, workbooks)).ToList();

                    // The root is taken over every key that BuildNode recorded in dict, not just
                    // the selected file paths.
                    var commonRoot = Utils.GetCommonRoot(dict.Keys);

                    var ctx = new ScanContext(commonRoot);
                    Actions = (ExcelMapBuilder.CreateOperationSequence(nodes), ctx);
                    ActionListElem?.SetSource(Actions.Value.Item1
                        .Select(v => new ListElemWrapper(v, ctx))
                        .ToList());

                    Redraw();
                }
                finally
                {
                    Excel.Finalize(app, workbooks);
                }
            };
            Add(btn);
        }
        else
        {
            Add(new Label("Select files to allow scaning", true)
            {
                TextAlignment = TextAlignment.Centered,
                X = 0,
                Y = 0,
                Width = Dim.Fill(),
                Height = Dim.Fill()
            });
        }

        // Bound from the cached Actions, so it shows the last scan's operations or an empty list.
        // Y = 1 leaves row 0 for the scan button or label, and Dim.Fill(1) reserves the bottom row
        // for the sync button or hint.
        ActionListElem = new ListView(Actions?.Item1.Select(v => new ListElemWrapper(v, Actions!.Value.Item2)).ToList() ?? [])
        {
            X = 0,
            Y = 1,
            Width = Dim.Fill(),
            Height = Dim.Fill(1),
        };
        Add(ActionListElem);

        if (channel is null || Actions is null)
        {
            // The hint names whichever prerequisites are missing. For example, with no channel and
            // no scan it reads "Select a channel and perform a scan to allow migration".
            Add(new Label((channel is null ? "Select a channel " : "") + (Actions is null ? (channel is null ? "and p" : "P") + "erform a scan " : "") + "to allow migration", true)
            {
                TextAlignment = TextAlignment.Centered,
                X = 0,
                Y = Pos.Bottom(ActionListElem),
                Width = Dim.Fill(),
            });
        }
        else
        {
            var btn = new Button("Sync files")
            {
                X = 0,
                Y = Pos.Bottom(ActionListElem),
                Width = Dim.Fill(),
            };
            btn.Clicked += () =>
            {
                // Re-checked at click time because Actions may have been cleared since this button
                // was drawn.
                if (Actions is not { Item1.Count: > 0 } || channel is null)
                    return;

                var client = Parent.Azure.Client!.Client;
                var team = Parent.Azure.SelectedTeam!;

                var progressDialog = new Dialog("Migration in progress...");

                // The work is queued on the main loop while the progress dialog below blocks in
                // Application.Run. The final RequestStop closes that dialog, so the click handler
                // can continue to Redraw.
                Application.MainLoop.Invoke(async () =>
                {
                    // Fetches the channel's files folder to supply the drive id, folder id and web
                    // URL for the SharepointContext.
                    var filesFolder = await client.Teams[team.Id].Channels[channel.Id].FilesFolder.GetAsync();
                    var ctx = new OperationContext(Actions.Value.Item2, new SharepointContext(filesFolder!.ParentReference!.DriveId!, filesFolder.Id!, filesFolder.WebUrl!));

                    var app = Excel.NewApp();
                    var workbooks = app.Workbooks;

                    var idx = 0;
                    try
                    {
                        foreach (var action in Actions.Value.Item1)
                        {
                            idx++;

                            progressDialog.Text = $"Running action {idx} of {Actions.Value.Item1.Count}\r\n" + action.Describe(ctx.Scan);
                            try
                            {
                                await action.Perform(client, workbooks, ctx);
                            }
                            catch (Exception ex)
                            {
                                // Set only by Cancel. Ignore just closes the error dialog, and the
                                // loop moves on to the next action.
                                var isCanceled = false;

                                var cancel = new Button("Cancel");
                                cancel.Clicked += () =>
                                {
                                    isCanceled = true;
                                    Application.RequestStop();
                                };

                                var ignore = new Button("Ignore");
                                ignore.Clicked += () =>
                                {
                                    Application.RequestStop();
                                };
                                var dialog = new Dialog("An error has occured:", cancel, ignore)
                                {
                                    Text = ex.Message
                                };
                                // Blocks the action loop until the user picks Cancel or Ignore.
                                Application.Run(dialog);

                                if (isCanceled)
                                    break;
                            }
                        }
                    }
                    finally
                    {
                        Excel.Finalize(app, workbooks);
                    }

                    // Discards the scan after the run, whether it completed or was cancelled, so
                    // another sync needs a fresh scan.
                    Actions = null;

                    Application.RequestStop();
                });

                Application.Run(progressDialog);

                Redraw();
            };
            Add(btn);
        }
    }
}
