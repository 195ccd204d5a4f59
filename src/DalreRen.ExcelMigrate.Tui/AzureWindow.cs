/*
 * Drives Azure AD sign-in and a two-step Team then Channel picker. The login button opens a modal
 * dialog while ClientInfo.Prepare runs on the main loop, and the frame is then redrawn from the
 * Client, SelectedTeam and SelectedChannel state. With no team chosen the list shows the joined
 * teams; otherwise it shows that team's channels plus a Change Team entry, and picking from that
 * list raises OnChannelSelected.
 */
using Microsoft.Graph.Models;
using Terminal.Gui;
using Application = Terminal.Gui.Application;

namespace DalreRen.ExcelMigrate.Tui;

internal class AzureWindow : FrameView
{
    public ClientInfo? Client { get; private set; } = null;
    public Team? SelectedTeam { get; private set; } = null;
    public Channel? SelectedChannel { get; private set; } = null;
    public event Action<Channel>? OnChannelSelected;

    public AzureWindow()
    {
        Title = "Excel Migrate TUI (Ctrl + Q to quit)";
        Button button = new("Log in", true)
        {
            X = Pos.Center(),
            Y = Pos.Center(),
        };
        button.Clicked += InitiateLogin;
        Add(button);
    }

    private void InitiateLogin()
    {
        Button cancelButton = new("Cancel");
        Label label = new("A browser window will open")
        {
            X = Pos.Center(),
            Y = Pos.Center(),
        };
        Dialog loginDialog = new("Azure AD Login", cancelButton)
        {
            Width = 50,
            Height = 8,
        };
        loginDialog.Add(label);
        cancelButton.Clicked += () => Application.RequestStop();
        // The login is queued on the UI main loop, and Run below then shows the dialog modally
        // while the login awaits.
        Application.MainLoop.Invoke(async () =>
        {
            Client = await ClientInfo.Prepare(DalreRen.ExcelMigrate.Client.Connect());
            // Cancel may already have stopped the dialog, so it is only stopped here if it is
            // still running.
            if (loginDialog.Running)
            {
                Application.RequestStop();
            }
            ShowTeamsOrChannels();
        });
        Application.Run(loginDialog);
    }

    private void ShowTeamsOrChannels()
    {
        if (Client == null)
        {
            throw new InvalidOperationException("Client is null");
        }

        // Each call rebuilds the whole frame from the current state, which is why the selection
        // handlers call this method again.
        RemoveAll();
        Add(new Label(Client.User));

        Label pickALabel = new()
        {
            Y = 1,
        };
        Add(pickALabel);

        ListView list = new()
        {
            Y = 3,
            Width = Dim.Fill(),
            Height = Dim.Fill(),
        };

        if (SelectedTeam == null)
        {
            pickALabel.Text = "Select a Team";
            list.SetSource(Client.Teams.Select(t => new ListItem(t)).ToList());
            list.OpenSelectedItem += (ListViewItemEventArgs args) =>
            {
                // Choosing a team redraws straight into the channel view for that team.
                SelectedTeam = ((ListItem)args.Value).IntoTeam();
                ShowTeamsOrChannels();
            };
        }
        else
        {
            pickALabel.Text = SelectedChannel switch
            {
                null => $"Select a Channel in {SelectedTeam.DisplayName}",
                not null => $"Selected: {SelectedTeam.DisplayName} / {SelectedChannel.DisplayName}",
            };
            list.OpenSelectedItem += (ListViewItemEventArgs args) =>
            {
                ListItem lit = (ListItem)args.Value;
                // A null Inner is the appended Change Team entry, so both selections are cleared
                // and the next redraw lists the teams again.
                if (lit.Inner == null)
                {
                    SelectedChannel = null;
                    SelectedTeam = null;
                }
                else
                {
                    SelectedChannel = lit.IntoChannel();
                }
                // Fires for a channel pick and for Change Team alike; after Change Team the
                // argument is null.
                OnChannelSelected?.Invoke(SelectedChannel!);
                ShowTeamsOrChannels();
            };

            Application.MainLoop.Invoke(async () =>
            {
                // Channels are fetched from Graph only the first time a team is opened, then
                // cached on the Team object for later visits.
                List<Channel> channels = SelectedTeam.Channels ?? (await Client!.Client.Teams[SelectedTeam.Id].Channels.GetAsync())!.Value!;
                SelectedTeam.Channels ??= channels;

                // The null item goes last, so Change Team always appears below the channels.
                list.SetSource(SelectedTeam.Channels.Select(t => new ListItem(t)).Append(new ListItem(null)).ToList());
            });
        }
        Add(list);
    }
}
