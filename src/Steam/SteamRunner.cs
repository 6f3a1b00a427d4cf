/*
 * Owns the Steam API lifetime for one command. StartSteam initializes the API and starts a
 * background loop that pumps callbacks; ShutdownSteamAsync stops that loop before shutting the API
 * down.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Steamworks;

namespace CydeTra.Steam;

public class SteamRunner
{
    public bool StartSteam()
    {
        // A second start while the runner is already active is refused.
        if (_cancelSteam != null)
        {
            return false;
        }

        if (!SteamAPI.Init())
        {
            Console.WriteLine("SteamAPI.Init() failed!");
            return false;
        }

        _cancelSteam = new CancellationTokenSource();
        var token = _cancelSteam.Token;
        _steamTask = Task.Run(() => SteamTask(token));
        return true;
    }

    public async Task ShutdownSteamAsync()
    {
        if (_cancelSteam == null)
        {
            return;
        }

        _cancelSteam.Cancel();
        // Cleared before the await, so a second shutdown call returns at once instead of
        // cancelling again.
        _cancelSteam = null;
        // The loop must exit before SteamAPI.Shutdown, so RunCallbacks is never called after the
        // API is shut down.
        await _steamTask!;
        _steamTask = null;

        SteamAPI.Shutdown();
    }

    private void SteamTask(CancellationToken token)
    {
        // Pumping every 50 ms is what delivers CallResult handlers such as OnCreateItem, so a
        // finished call can wait up to one sleep before its handler runs.
        while (!token.IsCancellationRequested)
        {
            SteamAPI.RunCallbacks();
            Thread.Sleep(50);
        }
    }

    private CancellationTokenSource? _cancelSteam;
    private Task? _steamTask;
}
