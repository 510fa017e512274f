using System;
using System.IO;
using PelriZo;
using UnityEngine;
using Xunit;

// The host's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Loads the plugin as the loader does, once with none of the three mods loaded and, for the mod
/// tests, once more after the loader has loaded them and started CraftFromContainers.
/// </summary>
public static class Host
{
    private static readonly Lazy<string> s_log = new Lazy<string>(() => Capture(() => new GameObject("plugin").AddComponent<MelteNoFixesPlugin>()));
    private static readonly Lazy<string> s_modLog = new Lazy<string>(() =>
    {
        _ = Log;
        Scene.LoadMods();
        return Capture(() => new GameObject("plugin").AddComponent<MelteNoFixesPlugin>());
    });

    public static string Log => s_log.Value;
    public static string ModLog => s_modLog.Value;

    /// <summary>
    /// A new world: its ZoneSystem with these keys set, and its ObjectDB.
    /// </summary>
    public static ZoneSystem World(params string[] keys)
    {
        _ = Log;
        new GameObject("ObjectDB").AddComponent<ObjectDB>();
        ZoneSystem zone = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
        foreach (string key in keys) zone.SetGlobalKey(key);
        return zone;
    }

    public static string Capture(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
