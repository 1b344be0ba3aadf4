using System;
using System.IO;
using BepInEx.Configuration;
using NoLimitsArsenalMod;
using UnityEngine;
using Xunit;

// The engine and the game keep static state, and the plug-in patches once: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plug-in once, before the first test, as the example host does, and runs frames as it does.
public abstract class HostTests
{
    protected static readonly string ConfigPath = Path.Combine("BepInEx", "config", "com.modauthor.nolimitsarsenal.cfg");
    protected static readonly NoLimitsArsenalPlugin Plugin;

    static HostTests()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        Plugin = new GameObject("BepInEx_Manager").AddComponent<NoLimitsArsenalPlugin>();
    }

    // Runs one frame and returns what the window drew.
    protected static string Frame(KeyCode? key = null, string click = null)
    {
        Input.keysDown.Clear();
        if (key != null) Input.keysDown.Add(key.Value);
        GUI.clicked = click;
        var drawn = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(drawn);
        try
        {
            Plugin.gameObject.SendMessage("Update");
            Plugin.gameObject.SendMessage("OnGUI");
        }
        finally { Console.SetOut(console); }
        return drawn.ToString();
    }

    // Runs the action with the setting at the given value, then puts the setting back.
    protected static void With(ConfigEntry<bool> setting, bool value, Action action)
    {
        bool before = setting.Value;
        setting.Value = value;
        try { action(); }
        finally { setting.Value = before; }
    }
}
