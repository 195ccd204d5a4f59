// Microsoft Graph stand-in: the Teams/SharePoint server can't be reached here. It answers, under /v1.0, only the requests that
// Excel Migrate makes. The user and the teams with their channels come from the JSON file --data names; uploads are written
// under the folder --storage names, in STORAGE/team/channel/.
// Start: dotnet run --project stubs/Graph -- --data stubs/Graph/directory.json --storage STORAGE --urls http://127.0.0.1:PORT
using System.Text.Json;

var app = WebApplication.Create(args);
var directory = JsonSerializer.Deserialize<DirectoryData>(File.ReadAllText(app.Configuration["data"]!), JsonSerializerOptions.Web)!;
var storage = app.Configuration["storage"]!;

TeamData? FindTeam(string team) => directory.Teams.FirstOrDefault(t => t.Id == team);
ChannelData? FindChannel(string team, string channel) => FindTeam(team)?.Channels.FirstOrDefault(c => c.Id == channel);
IResult NotFound(string what) => Results.Json(new { error = new { code = "itemNotFound", message = what + " not found" } }, statusCode: 404);
// A channel's files folder is the item named by the channel's id in the drive named by its team's id.
string FolderUrl(HttpRequest request, string team, string channel) => $"{request.Scheme}://{request.Host}/sites/{team}/{channel}";

var api = app.MapGroup("/v1.0");
// The /me answer carries only the display name, whereas Graph also returns the id, mail and other
// fields.
api.MapGet("/me", () => new { directory.DisplayName });
api.MapGet("/me/joinedTeams", () => new { value = directory.Teams.Select(t => new { t.Id, t.DisplayName }) });
api.MapGet("/teams/{team}/channels", (string team) =>
    FindTeam(team) is { } found ? Results.Ok(new { value = found.Channels }) : NotFound("team " + team));
api.MapGet("/teams/{team}/channels/{channel}/filesFolder", (string team, string channel, HttpRequest request) =>
    FindChannel(team, channel) is { } found
        ? Results.Ok(new { found.Id, Name = found.DisplayName, WebUrl = FolderUrl(request, team, channel), ParentReference = new { DriveId = team } })
        : NotFound("channel " + channel));
// PUT /drives/{drive}/items/{item}:/{path}:/content
api.MapPut("/drives/{drive}/items/{**rest}", async (string drive, string rest, HttpRequest request) =>
{
    var parts = Uri.UnescapeDataString(rest).Split(":/");
    if (parts.Length != 3 || parts[2] != "content" || FindChannel(drive, parts[0]) is null)
    {
        return NotFound("item " + rest);
    }
    var file = Path.Combine(storage, drive, parts[0], parts[1]);
    Directory.CreateDirectory(Path.GetDirectoryName(file)!);
    using (var stream = File.Create(file))
    {
        await request.Body.CopyToAsync(stream);
    }
    return Results.Ok(new { Id = parts[0] + "/" + parts[1], Name = Path.GetFileName(file), WebUrl = FolderUrl(request, drive, parts[0]) + "/" + parts[1] });
});

app.Run();

record ChannelData(string Id, string DisplayName);
record TeamData(string Id, string DisplayName, List<ChannelData> Channels);
record DirectoryData(string DisplayName, List<TeamData> Teams);
