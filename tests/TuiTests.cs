/*
 * Runs MigrateWindow under Terminal.Gui's FakeDriver. The helpers walk the view tree, press
 * buttons and open list items by calling their handlers directly. RunUntil pumps the main loop
 * until a condition holds, so results that arrive later can be awaited. WhenShown registers a
 * one-shot Iteration handler that acts on a modal dialog from inside its own loop, so it must be
 * registered before the action that shows the dialog.
 */
using DalreRen.ExcelMigrate.Tui;
using Microsoft.Graph.Models;
using Terminal.Gui;
using Application = Terminal.Gui.Application;
using Xunit;

namespace DalreRen.ExcelMigrate.Tests;

// The text UI's windows as MigrateWindow joins them, under Terminal.Gui's FakeDriver, against the Graph stand-in.
public sealed class TuiTests : IDisposable
{
    private readonly GraphStubServer graph = new();
    private readonly MigrateWindow window;

    public TuiTests()
    {
        // The server URL is published before any window is created.
        Environment.SetEnvironmentVariable("EXCELMIGRATE_GRAPH_URL", graph.Url);
        Application.Init(new FakeDriver());
        window = new MigrateWindow();
        Application.Begin(window);
    }

    public void Dispose()
    {
        // Clearing Iteration drops the handler of any WhenShown whose dialog never appeared, so it
        // cannot fire in a later test.
        Application.Iteration = null;
        Application.Shutdown();
        graph.Dispose();
    }

    /// <summary>
    /// Pre-order: each view comes before its own descendants, so Find returns the outermost match
    /// first.
    /// </summary>
    private static IEnumerable<View> All(View view) => view.Subviews.SelectMany(v => All(v).Prepend(v));
    /// <summary>
    /// First throws when nothing matches, which fails the test at the lookup.
    /// </summary>
    private static T Find<T>(View view, Func<T, bool>? match = null) where T : View => All(view).OfType<T>().First(v => match?.Invoke(v) ?? true);
    private static List<string> Labels(View view) => All(view).OfType<Label>().Select(l => l.Text.ToString()!).ToList();
    /// <summary>
    /// Reads the first ListView in the tree; a list with no source counts as empty.
    /// </summary>
    private static List<string> Items(View view) => Find<ListView>(view).Source?.ToList().Cast<object>().Select(i => i.ToString()!).ToList() ?? [];
    /// <summary>
    /// Calls OnClicked directly, skipping focus and key handling.
    /// </summary>
    private static void Click(View view, string text) => Find<Button>(view, b => b.Text == text).OnClicked();
    private static void Open(View view, int item)
    {
        // Waits until the list has items, or for RunUntil's deadline, before selecting by index.
        RunUntil(() => Items(view).Count > 0);
        var list = Find<ListView>(view);
        list.SelectedItem = item;
        list.OnOpenSelectedItem();
    }

    // Acts on the next dialog with this title once it runs, as the user would.
    private static void WhenShown(string title, Action<Dialog> act)
    {
        Action? handler = null;
        handler = () =>
        {
            if (Application.Current is Dialog dialog && dialog.Title == title)
            {
                // The handler unsubscribes before acting, so it runs once even if act pumps the
                // loop again.
                Application.Iteration -= handler;
                act(dialog);
            }
        };
        Application.Iteration += handler;
    }

    private static void RunUntil(Func<bool> done)
    {
        // A timeout does not throw; the assertions that follow report what was still missing.
        for (var deadline = DateTime.Now.AddSeconds(30); !done() && DateTime.Now < deadline; Thread.Sleep(10))
        {
            Application.MainLoop.MainIteration();
        }
    }

    private void LogIn() => Click(window.Azure, "Log in");

    private void PickChannel(int team, int channel)
    {
        LogIn();
        Open(window.Azure, team);
        Open(window.Azure, channel);
    }

    // Marks a.xlsx and d.xlsx in the file dialog and opens them.
    private string AddRootFiles()
    {
        var dir = CommandLineTests.MakeFiles();
        WhenShown("Select a .xls(x) file", dialog =>
        {
            ((OpenDialog)dialog).DirectoryPath = dir;
            var files = All(dialog).First(v => v.GetType().Name == "DirListView");
            // Space toggles the mark on the entry under the cursor, so two marks are set with a
            // gap of two rows.
            foreach (var key in new[] { Key.CursorDown, Key.CursorDown, Key.Space, Key.CursorDown, Key.CursorDown, Key.Space })
            {
                files.ProcessKey(new KeyEvent(key, new KeyModifiers()));
            }
            Click(dialog, "Open");
        });
        // The file dialog runs inside this click, which is why the WhenShown handler above is set
        // first.
        Click(window.Sources, "Add a file");
        return dir;
    }

    private ActionsWindow Actions => window.Subviews.OfType<ActionsWindow>().Single();

    [Fact]
    public void LogInShowsTheUserAndTheTeamsAndA_CancelledDialogLeavesTheAppRunning()
    {
        // Set first, so the assertion below shows that cancelling the login dialog did not clear
        // it.
        window.Running = true;
        WhenShown("Azure AD Login", dialog => Click(dialog, "Cancel"));
        LogIn();
        RunUntil(() => window.Azure.Client != null);
        Assert.True(window.Running);

        Assert.Equal(["Test User", "Select a Team"], Labels(window.Azure));
        Assert.Equal(["Finance", "Sales"], Items(window.Azure));
    }

    [Fact]
    public void A_TeamListsItsChannelsOnceAndA_ChannelIsSelected()
    {
        LogIn();
        Open(window.Azure, 1);
        Assert.Contains("Select a Channel in Sales", Labels(window.Azure));
        RunUntil(() => Items(window.Azure).Count > 0);
        // "Change Team" follows the channels, so index 2 returns to the team list, as used further
        // down.
        Assert.Equal(["General", "Reports", "Change Team"], Items(window.Azure));

        Channel? told = null;
        window.Azure.OnChannelSelected += c => told = c;
        Open(window.Azure, 1);
        Assert.Contains("Selected: Sales / Reports", Labels(window.Azure));
        Assert.Equal("Reports", told?.DisplayName);

        Open(window.Azure, 2);
        Assert.Equal(["Test User", "Select a Team"], Labels(window.Azure));
        Assert.Null(window.Azure.SelectedChannel);
        Open(window.Azure, 1);
        // Reopening Sales yields the same channel list object, so the channels were not fetched a
        // second time.
        Assert.Same(window.Azure.Client!.Teams[1].Channels, window.Azure.SelectedTeam!.Channels);
    }

    [Fact]
    public void RootFilesAreAddedAndRemovedOnlyWhenConfirmed()
    {
        var dir = AddRootFiles();
        Assert.Equal([dir + "/a.xlsx", dir + "/d.xlsx"], Items(window.Sources));

        // The removal confirmation dialog has an empty title.
        WhenShown("", dialog => Click(dialog, "Cancel"));
        Open(window.Sources, 0);
        Assert.Equal(2, Items(window.Sources).Count);

        WhenShown("", dialog => Click(dialog, "OK"));
        Open(window.Sources, 0);
        Assert.Equal([dir + "/d.xlsx"], Items(window.Sources));
        Assert.Equal([dir + "/d.xlsx"], window.Sources.SelectedFiles);
    }

    [Fact]
    public void ScanListsTheOperationsAndTheBottomLineSaysWhatIsMissing()
    {
        Assert.Equal(["Select files to allow scaning", "Select a channel and perform a scan to allow migration"], Labels(Actions));
        var dir = AddRootFiles();
        Click(Actions, "Scan files");

        Assert.Equal([$"upload independent file {dir}/sub/c.xlsx -> sub/c.xlsx", $"upload independent file {dir}/notes.xlsx -> notes.xlsx",
            $"fix 1 reference and upload file {dir}/b.xlsx -> b.xlsx", $"fix 2 references and upload file {dir}/a.xlsx -> a.xlsx",
            $"break reference cycle in {dir}/e.xlsx -> e.xlsx", $"break reference cycle in {dir}/d.xlsx -> d.xlsx"], Items(Actions));
        Assert.Equal(["Select a channel to allow migration"], Labels(Actions));
        PickChannel(0, 0);
        Assert.Empty(Labels(Actions));

        WhenShown("", dialog => Click(dialog, "OK"));
        Open(window.Sources, 0);
        // Removing a root file drops the scan's operations, so a new scan is needed.
        Assert.Empty(Items(Actions));
        Assert.Equal(["Perform a scan to allow migration"], Labels(Actions));
    }

    [Fact]
    public void SyncUploadsIntoTheChannelAndStopsOrGoesOnAtAnError()
    {
        PickChannel(1, 1);
        var dir = AddRootFiles();
        var notes = Path.Combine(dir, "notes.xlsx");
        string Uploaded(string path) => graph.Uploaded("t2", "c2", path);

        Click(Actions, "Scan files");
        // Moving notes away after the scan makes its upload fail. In operation order (sub/c,
        // notes, b, a, e, d), Cancel stops after sub/c, so b is never uploaded.
        File.Move(notes, notes + ".away");
        WhenShown("An error has occured:", dialog => Click(dialog, "Cancel"));
        Click(Actions, "Sync files");
        Assert.True(File.Exists(Uploaded("sub/c.xlsx")));
        Assert.False(File.Exists(Uploaded("b.xlsx")));
        Assert.Empty(Items(Actions));
        Assert.Equal(["Perform a scan to allow migration"], Labels(Actions));

        File.Move(notes + ".away", notes);
        Click(Actions, "Scan files");
        File.Delete(notes);
        // With Ignore, the run goes past the failed notes upload; a's link to notes stays
        // relative, while its link to b is rewritten.
        WhenShown("An error has occured:", dialog => Click(dialog, "Ignore"));
        Click(Actions, "Sync files");
        // No output folder is set here, so uploads go to the channel's root.
        var web = graph.Url.Replace("/v1.0", "/sites/t2/c2/");
        Assert.Equal([web + "b.xlsx", "notes.xlsx"], Workbooks.Links(Uploaded("a.xlsx")));
        Assert.Equal([web + "d.xlsx", "missing.xlsx"], Workbooks.Links(Uploaded("e.xlsx")));
        Assert.Equal([web + "e.xlsx", web + "sub/c.xlsx"], Workbooks.Links(Uploaded("d.xlsx")));
        Assert.False(File.Exists(Uploaded("notes.xlsx")));
    }
}
