using HarmonyLib;
using System.Collections.Generic;

namespace NoLimitsArsenalMod
{
    [HarmonyPatch(typeof(PunManager), "SpawnShopItem")]
    public static class Patch_PunManager_SpawnShopItem
    {
        /// <summary>
        /// Allows duplicate items in the shop.
        /// Only expands the list if fewer than 6 items are present,
        /// by appending a copy of the current list.
        /// </summary>
        public static void Prefix(List<Item> itemList, ref int spawnCount)
        {
            // Leaves the list untouched when the setting is off or the list is null.
            if (!NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value || itemList == null) return;
            try
            {
                if (itemList.Count > 0 && itemList.Count < 6)
                {
                    // Appends one copy of each entry, so 5 items become 10; spawnCount is left
                    // unchanged.
                    itemList.AddRange(new List<Item>(itemList));
                }
            }
            catch (System.Exception) { }
        }
    }
}
