// Stand-in for the Steam client: it starts from steam_appid.txt in the current directory, as Steam
// does for a program it did not launch, and hands each finished call to its CallResult only from
// RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks;

public static class SteamAPI
{
    public static bool Init()
    {
        if (!File.Exists("steam_appid.txt") || !uint.TryParse(File.ReadAllText("steam_appid.txt").Trim(), out var appId))
        {
            return false;
        }

        SteamUtils.AppId = new AppId_t(appId);
        SteamUGC.Load();
        return true;
    }

    public static void RunCallbacks()
    {
        var ready = new List<(Action<object> Handler, object Result)>();
        lock (Lock)
        {
            foreach (var call in _waiting.Keys.Where(_finished.ContainsKey).ToList())
            {
                _waiting.Remove(call, out var handler);
                _finished.Remove(call, out var result);
                ready.Add((handler!, result!));
            }
        }

        // No lock is held here, since a handler may start new calls.
        foreach (var (handler, result) in ready)
        {
            handler(result);
        }
    }

    public static void Shutdown()
    {
        lock (Lock)
        {
            _waiting.Clear();
            _finished.Clear();
        }
    }

    internal static SteamAPICall_t Finish(object result)
    {
        lock (Lock)
        {
            var call = new SteamAPICall_t(++_lastCall);
            _finished.Add(call, result);
            return call;
        }
    }

    internal static void Await(SteamAPICall_t call, Action<object> handler)
    {
        lock (Lock)
        {
            _waiting[call] = handler;
        }
    }

    private static readonly object Lock = new();
    private static readonly Dictionary<SteamAPICall_t, object> _finished = new();
    private static readonly Dictionary<SteamAPICall_t, Action<object>> _waiting = new();
    private static ulong _lastCall;
}

public class CallResult<T> where T : struct
{
    public static CallResult<T> Create(Action<T, bool>? func = null) => new() { _func = func };

    public void Set(SteamAPICall_t hAPICall, Action<T, bool>? func = null)
    {
        _func = func ?? _func;
        SteamAPI.Await(hAPICall, result => _func?.Invoke((T)result, false));
    }

    private Action<T, bool>? _func;
}

public static class SteamUtils
{
    public static AppId_t GetAppID() => AppId;

    internal static AppId_t AppId;
}

public static class SteamUser
{
    /// <summary>
    /// The one signed-in local user.
    /// </summary>
    public static CSteamID GetSteamID() => new(1);
}
