/*
 * Tests the shop patches. A gun already bought is offered by the shop again and gets raised caps.
 * A short shop roll is padded before its items spawn. The limit unlock leaves crystals and
 * upgrades at their single caps. Each case is run again with its setting off, to show that the
 * game's own behaviour comes back.
 */
using System.Collections.Generic;
using System.Linq;
using NoLimitsArsenalMod;
using UnityEngine;
using Xunit;

public class ShopTests : HostTests
{
    // A new run's stats holding the given items, with the game's own caps.
    internal static StatsManager Stats(params Item[] items)
    {
        var stats = new GameObject("Stats Manager").AddComponent<StatsManager>();
        foreach (var item in items) stats.itemDictionary[item.name] = item;
        return stats;
    }

    internal static Item Shotgun() => new Item { name = "Item Gun Shotgun", itemType = SemiFunc.itemType.gun, itemVolume = itemVolume.medium };

    static List<Item> Collect(Item shotgun)
    {
        // The shotgun is bought once, so the shop's collection step sees it as purchased; with
        // restocking off this list comes back empty.
        Stats(shotgun).ItemPurchase(shotgun.name);
        var shop = new GameObject("Shop Manager").AddComponent<ShopManager>();
        shop.GetAllItemsFromStatsManager();
        return shop.potentialItems;
    }

    [Fact]
    public void BoughtWeaponRollsInTheShopAgain()
    {
        var shotgun = Shotgun();
        Assert.Contains(shotgun, Collect(shotgun));
        // The patch writes these onto the item itself: at most 2 on the shelf, and 999 owned and
        // 999 purchasable.
        Assert.Equal((2, 999, 999), (shotgun.maxAmountInShop, shotgun.maxAmount, shotgun.maxPurchaseAmount));

        // A fresh shotgun is used here, since the first one already carries the raised caps.
        With(NoLimitsArsenalPlugin.RestockPurchasedWeapons, false, () => Assert.Empty(Collect(Shotgun())));
    }

    [Fact]
    public void ShortShopRollIsDoubledBeforeItSpawns()
    {
        var pun = new GameObject("Pun Manager").AddComponent<PunManager>();
        int SpawnCalls(int calls, List<Item> roll)
        {
            int spawnCount = 0;
            // spawnCount is passed by ref, so each call's increment adds up over the loop, and
            // each call takes one item off the roll.
            for (int i = 0; i < calls; i++) pun.SpawnShopItem(roll, ref spawnCount);
            return spawnCount;
        }
        List<Item> Roll(int count) => Enumerable.Range(0, count).Select(i => Shotgun()).ToList();

        // A three-item roll gives six spawns from six calls, so it was lengthened to six before
        // spawning.
        Assert.Equal(6, SpawnCalls(6, Roll(3)));
        var longRoll = Roll(6);
        SpawnCalls(1, longRoll);
        // A six-item roll is left at its length: one call takes one item, leaving five.
        Assert.Equal(5, longRoll.Count);
        // With restocking off, the three items run out after three spawns and the other three
        // calls spawn nothing.
        With(NoLimitsArsenalPlugin.RestockPurchasedWeapons, false, () => Assert.Equal(3, SpawnCalls(6, Roll(3))));
    }

    [Fact]
    public void UnlockSkipsCrystalsAndUpgrades()
    {
        var kept = new[]
        {
            new Item { name = "Item Power Crystal", itemType = SemiFunc.itemType.power_crystal, physicalItem = true },
            new Item { name = "Item Upgrade Player Health", itemType = SemiFunc.itemType.player_upgrade, physicalItem = true },
            new Item { name = "Item Upgrade Map", itemType = SemiFunc.itemType.item_upgrade },
            new Item { name = "Item Soul crystal", itemType = SemiFunc.itemType.tool, physicalItem = true },
        };
        var sword = new Item { name = "Item Melee Sword", itemType = SemiFunc.itemType.melee };
        Stats(kept.Append(sword).ToArray());

        NoLimitsArsenalPlugin.UnlockItemLimits();

        // The soul crystal is a tool, so it must be kept back by its name, not its type. The
        // name's lowercase "crystal" still has to match.
        Assert.All(kept, item => Assert.Equal((1, 1, 1), (item.maxAmount, item.maxAmountInShop, item.maxPurchaseAmount)));
        // The sword has no physicalItem flag and still gets the raised cap.
        Assert.Equal(999, sword.maxAmount);
    }
}
