/*
 * Each test starts the built CydeTra.dll under dotnet in its own temporary folder, which the
 * constructor seeds and Dispose deletes. It then checks the exit code, the combined output, and
 * the steam_workshop.json that the Steam stub writes there. xUnit builds a new instance for every
 * test, so no workshop state carries over from one test to another.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace CydeTra.Tests;

/// <summary>
/// Runs the built program as its users do, in a fresh folder holding steam_appid.txt.
/// </summary>
public class CommandTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("cydetra").FullName;

    public CommandTests()
    {
        // SteamAPI.Init reads this file from the working directory and needs it to parse as an
        // unsigned number, or the program stops before any command runs.
        File.WriteAllText(Path.Combine(_folder, "steam_appid.txt"), "480");
        // An empty file is enough, because the stub only checks that the preview path exists.
        File.WriteAllText(Path.Combine(_folder, "p.png"), "");
        Directory.CreateDirectory(Path.Combine(_folder, "content"));
    }

    public void Dispose() => Directory.Delete(_folder, true);

    [Fact]
    public void CreateAddsItemWithItsFields()
    {
        var (exit, output) = Run("create", "--title", "A", "--description", "d", "--tags", "x", "--tags", "y",
            "--item-preview", "p.png", "--item-content", "content");

        Assert.Equal(0, exit);
        // Create is expected to report both the new item and a following update pass; ids start at
        // 1 in an empty workshop.
        Assert.Contains("Created item 1", output);
        Assert.Contains("Updated item 1", output);
        var workshop = Workshop();
        Assert.Contains("\"Title\": \"A\"", workshop);
        Assert.Contains("\"Description\": \"d\"", workshop);
        Assert.Matches("\"Tags\": \\[\\s*\"x\",\\s*\"y\"", workshop);
        // Relative arguments are expected to be stored as full paths under the test folder.
        Assert.Contains(Path.Combine(_folder, "p.png"), workshop);
        Assert.Contains(Path.Combine(_folder, "content"), workshop);
    }

    [Fact]
    public void ListShowsItemsOldestFirst()
    {
        Run("create", "--title", "A");
        Run("create", "--title", "Second");

        var (exit, output) = Run("list");

        Assert.Equal(0, exit);
        // List prints "title - id" lines in creation order, with nothing else on stdout or stderr,
        // since the whole output must match exactly.
        Assert.Equal("A - 1\nSecond - 2\n", output);
    }

    [Fact]
    public void UpdateChangesOnlyTheFieldsGiven()
    {
        Run("create", "--title", "A", "--tags", "x");

        var (exit, output) = Run("update", "1", "--title", "B", "--visibility", "Public");

        Assert.Equal(0, exit);
        Assert.Contains("Updated item 1", output);
        Assert.Equal("B - 1\n", Run("list").Output);
        var workshop = Workshop();
        // Tags were not given in this update, so their null leaves the stored tags as they were.
        Assert.Matches("\"Tags\": \\[\\s*\"x\"", workshop);
        Assert.Contains("\"Visibility\": \"Public\"", workshop);

        Assert.Equal(0, Run("update", "1", "--description", "d").Exit);
        // A later update without --visibility must keep Public, because a null visibility keeps
        // the stored value.
        Assert.Contains("\"Visibility\": \"Public\"", Workshop());
    }

    [Theory]
    [InlineData("Must specify a workshop id", "update", "0", "--title", "x")]
    [InlineData("Must specify at least one option", "update", "1", "--visibility", "Public")]
    public void UpdateRejectsMissingIdOrOptions(string message, params string[] args)
    {
        var (exit, output) = Run(args);

        Assert.NotEqual(0, exit);
        Assert.Contains(message, output);
    }

    [Fact]
    public void SteamDoesNotStartWithoutAppId()
    {
        File.Delete(Path.Combine(_folder, "steam_appid.txt"));

        var (exit, output) = Run("list");

        Assert.NotEqual(0, exit);
        Assert.Contains("SteamAPI.Init() failed!", output);
    }

    [Fact]
    public void MissingPreviewFailsTheUpdatePass()
    {
        // The item is still created, but its update pass fails because the stub answers
        // FileNotFound for a preview path that does not exist.
        var create = Run("create", "--title", "A", "--item-preview", "missing.png");
        var update = Run("update", "1", "--item-preview", "missing.png");

        foreach (var (exit, output) in new[] { create, update })
        {
            Assert.NotEqual(0, exit);
            Assert.Contains("SteamUGC.SubmitItemUpdate returned k_EResultFileNotFound", output);
        }
    }

    private string Workshop() => File.ReadAllText(Path.Combine(_folder, "steam_workshop.json"));

    private (int Exit, string Output) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _folder, RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "CydeTra.dll"));
        foreach (var arg in args)
        {
            start.ArgumentList.Add(arg);
        }

        using var process = Process.Start(start)!;
        // Stdout is read asynchronously while stderr is read to its end, so a full pipe on either
        // stream cannot block the child and hang the wait.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        // Stdout comes first, then stderr, so Contains checks pass whichever stream carries the
        // message.
        return (process.ExitCode, output.Result + error);
    }
}
