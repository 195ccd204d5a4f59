/*
 * Starts GraphStub.dll with "dotnet exec" on port 0, so the OS picks a free port. It reads
 * standard output until the "Now listening on:" line, takes the URL from it and appends /v1.0.
 * Dispose kills the process and waits for it to exit.
 */
using System.Diagnostics;
using System.Text.Json;

namespace DalreRen.ExcelMigrate.Tests;

// Starts the Graph stand-in on a free loopback port, with one user, two teams and their channels, storing uploads in a temp folder.
public sealed class GraphStubServer : IDisposable
{
    private readonly Process process;
    public string Storage { get; } = Directory.CreateTempSubdirectory().FullName;
    public string Url { get; }

    public GraphStubServer()
    {
        var data = Path.Combine(Storage, "directory.json");
        File.WriteAllText(data, JsonSerializer.Serialize(new
        {
            displayName = "Test User",
            teams = new[]
            {
                new { id = "t1", displayName = "Finance", channels = new[] { new { id = "c1", displayName = "General" } } },
                new { id = "t2", displayName = "Sales", channels = new[] { new { id = "c1", displayName = "General" }, new { id = "c2", displayName = "Reports" } } },
            },
        }));
        var dll = Path.Combine(AppContext.BaseDirectory, "GraphStub.dll");
        process = Process.Start(new ProcessStartInfo("dotnet", ["exec", dll, "--data", data, "--storage", Storage, "--urls", "http://127.0.0.1:0"])
        {
            RedirectStandardOutput = true,
        })!;
        string? line;
        while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("Now listening on: ")) { }
        Url = line!.Split("Now listening on: ")[1].Trim() + "/v1.0";
        // Draining the remaining output keeps the redirected pipe from filling and stalling the
        // server's logging.
        process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
    }

    /// <summary>
    /// Mirrors the server's storage layout of STORAGE/team/channel/path.
    /// </summary>
    public string Uploaded(string team, string channel, string path) => Path.Combine(Storage, team, channel, path);

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
