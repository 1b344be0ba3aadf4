// The example host: does the part of BepInEx's chainloader and of the engine's frame loop that the
// plug-in needs, and no more. Each line of standard input is one frame: the KeyCode names pressed in
// it (F1, Insert), or "click <text>" to click the control with that text.
using System;
using NoLimitsArsenalMod;
using UnityEngine;

var host = new GameObject("BepInEx_Manager");
host.AddComponent<NoLimitsArsenalPlugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    Input.keysDown.Clear();
    GUI.clicked = null;
    if (line.StartsWith("click ")) GUI.clicked = line.Substring("click ".Length).Trim();
    else foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        if (Enum.TryParse(word, out KeyCode key)) Input.keysDown.Add(key);
    host.SendMessage("Update");
    host.SendMessage("OnGUI");
}
