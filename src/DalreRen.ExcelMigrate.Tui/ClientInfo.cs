/*
 * Fetches the signed-in user and their joined Teams through Microsoft Graph and bundles them with
 * the client for later channel lookups.
 */
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace DalreRen.ExcelMigrate.Tui;

internal record ClientInfo(GraphServiceClient Client, string User, List<Team> Teams)
{
    public static async Task<ClientInfo> Prepare(GraphServiceClient client)
    {
        User user = (await client.Me.GetAsync())!;
        TeamCollectionResponse? joinedTeams = await client.Me.JoinedTeams.GetAsync();

        return new ClientInfo(client, user.DisplayName!, joinedTeams!.Value!.ToList());
    }
}
