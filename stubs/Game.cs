// Stand-in for the game's own classes, which are not served here: only the members the plug-in
// patches and reads, doing plainly what the game does with them. Methods that the plug-in patches
// are kept from inlining so that every call runs through the patch.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Tests")]

public class Enemy : MonoBehaviour
{
    internal EnemyHealth Health;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;
    public bool spawnValuable = true;
    public int spawnValuableMax = 3;
    internal int spawnValuableCurrent;
    internal int healthCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake()
    {
        healthCurrent = health;
    }
}

public class EnemyParent : MonoBehaviour
{
    public string enemyName;
    internal Enemy Enemy;
    internal float valuableSpawnTimer;
    // Soul orbs this enemy has dropped.
    public int orbsDropped;

    // A dead enemy drops one soul orb, while the cap allows it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Despawn()
    {
        EnemyHealth health = Enemy != null ? Enemy.Health : null;
        if (health == null || health.healthCurrent > 0) return;
        if (health.spawnValuable && health.spawnValuableCurrent < health.spawnValuableMax)
        {
            health.spawnValuableCurrent++;
            orbsDropped++;
        }
    }
}

public class EnemyGnome : MonoBehaviour { }
public class EnemyBang : MonoBehaviour { }

public class EnemyTick : MonoBehaviour
{
    internal int stolenHealth;
}

public class EnemyTickAnim : MonoBehaviour
{
    public bool hasBeenFull;
}

public enum itemVolume { small, medium, large }

public class ItemVolume : MonoBehaviour
{
    public itemVolume itemVolume;
}

public class Item : UnityEngine.Object
{
    public SemiFunc.itemType itemType;
    public itemVolume itemVolume;
    public bool physicalItem;
    public int maxAmount = 1;
    public int maxAmountInShop = 1;
    public bool maxPurchase = true;
    public int maxPurchaseAmount = 1;
}

public static class SemiFunc
{
    public enum itemType { drone, cart, item_upgrade, player_upgrade, power_crystal, grenade, melee, healthPack, tracker, mine, pocket_cart, tool, gun, weapon }

    // The multiplayer role: this machine hosts unless it joined as a client.
    public static bool isMasterClient = true;

    public static bool IsNotMasterClient() => !isMasterClient;

    public static int StatGetItemsPurchased(string itemName)
    {
        return StatsManager.instance.itemsPurchased.TryGetValue(itemName, out int count) ? count : 0;
    }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public Dictionary<string, Item> itemDictionary = new Dictionary<string, Item>();
    public Dictionary<string, int> itemsPurchased = new Dictionary<string, int>();

    void Awake()
    {
        instance = this;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ItemPurchase(string itemName)
    {
        itemsPurchased[itemName] = SemiFunc.StatGetItemsPurchased(itemName) + 1;
    }
}

public class ShopManager : MonoBehaviour
{
    public List<Item> potentialItems = new List<Item>();

    // The shop may roll each item bought fewer times than its shop cap.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager()
    {
        potentialItems.Clear();
        foreach (Item item in StatsManager.instance.itemDictionary.Values)
            if (SemiFunc.StatGetItemsPurchased(item.name) < item.maxAmountInShop) potentialItems.Add(item);
    }
}

public class ItemManager : MonoBehaviour
{
    public List<Item> purchasedItems = new List<Item>();
    public List<ItemVolume> itemVolumes = new List<ItemVolume>();

    // One entry per copy bought, up to the item's maxAmount.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetPurchasedItems()
    {
        purchasedItems.Clear();
        foreach (Item item in StatsManager.instance.itemDictionary.Values)
            for (int i = Math.Min(SemiFunc.StatGetItemsPurchased(item.name), item.maxAmount); i > 0; i--) purchasedItems.Add(item);
    }
}

public class PunManager : MonoBehaviour
{
    public List<Item> shopItems = new List<Item>();

    // Takes the first item of the roll into the shop.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnShopItem(List<Item> itemList, ref int spawnCount)
    {
        if (itemList.Count == 0) return;
        shopItems.Add(itemList[0]);
        itemList.RemoveAt(0);
        spawnCount++;
    }
}
