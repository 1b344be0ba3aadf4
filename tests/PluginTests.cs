using System.IO;
using HarmonyLib;
using NoLimitsArsenalMod;
using UnityEngine;
using Xunit;

public class PluginTests : HostTests
{
    const string SoulsToggle = "Бесконечные сферы-души с мобов";

    [Fact]
    public void LoadBindsBothSettingsOnAndPatchesEveryTarget()
    {
        // Plugin comes from the shared test host and must be the very object the plug-in stored as
        // its static Instance.
        Assert.Same(Plugin, NoLimitsArsenalPlugin.Instance);
        Assert.True(NoLimitsArsenalPlugin.InfiniteMobSouls.Value);
        Assert.True(NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value);
        var targets = new[]
        {
            AccessTools.Method(typeof(EnemyParent), "Despawn"),
            AccessTools.Method(typeof(EnemyHealth), "Awake"),
            AccessTools.Method(typeof(ShopManager), "GetAllItemsFromStatsManager"),
            AccessTools.Method(typeof(StatsManager), "ItemPurchase"),
            AccessTools.Method(typeof(ItemManager), "GetPurchasedItems"),
            AccessTools.Method(typeof(PunManager), "SpawnShopItem"),
        };
        // Harmony.GetPatchInfo gives null for a method nobody patched, so a target the plug-in
        // skipped fails here as well as one patched under another id.
        foreach (var target in targets)
            Assert.Contains("com.modauthor.nolimitsarsenal", Harmony.GetPatchInfo(target).Owners);
    }

    [Fact]
    public void MenuOpensWithAKeyTogglesASettingAndSavesOnClose()
    {
        With(NoLimitsArsenalPlugin.InfiniteMobSouls, true, () =>
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // While the menu is shut, a frame with no key and no click prints nothing at all.
            Assert.Equal("", Frame());

            // F1 opens the menu on this frame. The window then prints its title and both toggles,
            // and unlocks and shows the cursor.
            string window = Frame(KeyCode.F1);
            Assert.Contains("No Limits Arsenal v1.0.6", window);
            Assert.Contains("[x] " + SoulsToggle, window);
            Assert.Contains("[x] Повторное появление оружия в магазинах", window);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));

            // A click matched by text flips the toggle while that same frame draws, so the printed
            // box and the entry's Value are already off.
            Assert.Contains("[ ] " + SoulsToggle, Frame(click: SoulsToggle));
            Assert.False(NoLimitsArsenalPlugin.InfiniteMobSouls.Value);

            // Insert also closes the menu. Closing relocks and hides the cursor and writes the
            // changed setting, here False, into the config file.
            Assert.Equal("", Frame(KeyCode.Insert));
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.Contains("InfiniteMobSouls = False", File.ReadAllText(ConfigPath));
        });
    }

    [Fact]
    public void CloseButtonRestoresTheCursorAndSaves()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Frame(KeyCode.F1);
        // The file is deleted first, so the RestockPurchasedWeapons line below can only come from
        // the close button saving.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);

        Assert.Contains("[Закрыть меню (F1)]", Frame(click: "Закрыть меню (F1)"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Contains("RestockPurchasedWeapons = True", File.ReadAllText(ConfigPath));
        // The frame after the click prints nothing, which shows that the button really shut the
        // menu.
        Assert.Equal("", Frame());
    }
}
