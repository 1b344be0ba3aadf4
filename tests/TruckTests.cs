/*
 * Tests the truck patch on ItemManager.GetPurchasedItems. On the host with restocking on, every
 * bought copy of a weapon gets its own purchased entry and a cloned item volume placed beside the
 * first. On a client, or with the setting off, the truck stays with the game's single entry and
 * volume. Crystals are taken off the list whatever was bought.
 */
using NoLimitsArsenalMod;
using UnityEngine;
using Xunit;

public class TruckTests : HostTests
{
    // A truck with one volume of the shotgun's size, and the shotgun bought the given times.
    static ItemManager Truck(int shotgunsBought, params Item[] others)
    {
        var shotgun = ShopTests.Shotgun();
        var stats = ShopTests.Stats(others);
        stats.itemDictionary[shotgun.name] = shotgun;
        // Several purchases of one name. Left alone the game lists it once, as the setting-off
        // case below shows.
        for (int i = 0; i < shotgunsBought; i++) stats.ItemPurchase(shotgun.name);
        foreach (var item in others) stats.ItemPurchase(item.name);

        var volume = new GameObject("Item Volume").AddComponent<ItemVolume>();
        volume.itemVolume = itemVolume.medium;
        volume.transform.parent = new GameObject("Truck").transform;
        volume.transform.position = new Vector3(1, 2, 3);
        volume.transform.rotation = new Quaternion(0, 1, 0, 0);
        var items = new GameObject("Item Manager").AddComponent<ItemManager>();
        items.itemVolumes.Add(volume);
        items.GetPurchasedItems();
        return items;
    }

    static void AssertAt(float x, float y, float z, Vector3 position)
    {
        // Compared to three decimals, since the offsets are float sums.
        Assert.Equal(x, position.x, 3);
        Assert.Equal(y, position.y, 3);
        Assert.Equal(z, position.z, 3);
    }

    [Fact]
    public void EveryBoughtCopyGetsAVolume()
    {
        var items = Truck(3);
        Assert.Equal(3, items.purchasedItems.Count);
        Assert.Equal(3, items.itemVolumes.Count);
        Transform first = items.itemVolumes[0].transform;
        foreach (var added in items.itemVolumes.GetRange(1, 2))
        {
            Assert.Equal(itemVolume.medium, added.itemVolume);
            Assert.Same(first.parent, added.transform.parent);
            // Copies keep the first volume's size, parent and rotation.
            Assert.Equal(first.rotation, added.transform.rotation);
        }
        // From the first volume at (1, 2, 3), the copies sit 0.35 to either side in x, and each
        // steps 0.05 higher in y and 0.1 further in z.
        AssertAt(0.65f, 2.05f, 3.1f, items.itemVolumes[1].transform.position);
        AssertAt(1.35f, 2.10f, 3.2f, items.itemVolumes[2].transform.position);
    }

    [Fact]
    public void ClientOrSettingOffLeavesTheTruckAsTheGameMadeIt()
    {
        // isMasterClient is static, so it is set back in finally; otherwise later tests would run
        // as a client.
        SemiFunc.isMasterClient = false;
        try { Assert.Single(Truck(2).itemVolumes); }
        finally { SemiFunc.isMasterClient = true; }

        With(NoLimitsArsenalPlugin.RestockPurchasedWeapons, false, () =>
        {
            var items = Truck(2);
            Assert.Single(items.purchasedItems);
            Assert.Single(items.itemVolumes);
        });
    }

    [Fact]
    public void CrystalsAreTakenOffTheTruck()
    {
        var items = Truck(1,
            new Item { name = "Item Power Crystal", itemType = SemiFunc.itemType.power_crystal },
            new Item { name = "Item Soul Crystal", itemType = SemiFunc.itemType.tool });
        // The power crystal is dropped by its type. The soul crystal, a tool, is dropped too,
        // leaving only the shotgun.
        Assert.Equal("Item Gun Shotgun", Assert.Single(items.purchasedItems).name);
    }
}
