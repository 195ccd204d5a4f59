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
        Dialog bi = new("Azure AD Login", cancelButton)
        {
            Width = 50,
            Height = 8,
        };
        bi.Add(label);
        cancelButton.Clicked += () => Application.RequestStop();
        Application.MainLoop.Invoke(async () =>
        {
            Client = await ClientInfo.Prepare(DalreRen.ExcelMigrate.Client.Connect());
            if (bi.Running)
            {
                Application.RequestStop();
            }
            TransformIntoAPickle();
        });
        Application.Run(bi);
    }

    private void TransformIntoAPickle()
    {
        if (Client == null)
        {
            throw new InvalidOperationException("Client is null");
        }

        RemoveAll();
        Add(new Label(Client?.User!));

        Label pickALabel = new()
        {
            Y = 1,
        };
        Add(pickALabel);

        ListView ts = new()
        {
            Y = 3,
            Width = Dim.Fill(),
            Height = Dim.Fill(),
        };

        if (SelectedTeam == null)
        {
            pickALabel.Text = "Select a Team";
            ts.SetSource(Client!.Teams.Select(t => new ListItem(t)).ToList());
            ts.OpenSelectedItem += (ListViewItemEventArgs args) =>
            {
                SelectedTeam = ((ListItem)args.Value).IntoTeam();
                TransformIntoAPickle();
            };
        }
        else
        {
            pickALabel.Text = SelectedChannel switch
            {
                null => $"Select a Channel in {SelectedTeam.DisplayName}",
                not null => $"Selected: {SelectedTeam.DisplayName} / {SelectedChannel.DisplayName}",
            };
            ts.OpenSelectedItem += (ListViewItemEventArgs args) =>
            {
                ListItem lit = (ListItem)args.Value;
                if (lit.Inner == null)
                {
                    SelectedChannel = null;
                    SelectedTeam = null;
                }
                else
                {
                    SelectedChannel = lit.IntoChannel();
                }
                OnChannelSelected?.Invoke(SelectedChannel!);
                TransformIntoAPickle();
            };

            Application.MainLoop.Invoke(async () =>
            {
                List<Channel> channels = SelectedTeam.Channels ?? (await Client!.Client.Teams[SelectedTeam.Id].Channels.GetAsync())!.Value!;
                SelectedTeam.Channels ??= channels;

                ts.SetSource(SelectedTeam.Channels.Select(t => new ListItem(t)).Append(new ListItem(null)).ToList());
            });
        }
        Add(ts);
    }
}
