/*
 * Binds two config toggles, applies the Harmony patch classes below, and draws an in-game window
 * for flipping the toggles. With the soul toggle on, the patches on enemy health Awake and enemy
 * despawn turn soul spawning on, raise the cap and reset the spawn counter, except for enemies
 * that IsExcludedEnemy rejects. With the restock toggle on, UnlockItemLimits rewrites item limits
 * before shop rolls, after each purchase and before purchased items are gathered. The host then
 * clones truck item volumes so purchased items with no free volume of matching size still get a
 * slot. The patches read the static entries on every call, so a toggle change takes effect on the
 * next patched call.
 */
using BepInEx;
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NoLimitsArsenalMod
{
    [BepInPlugin("com.modauthor.nolimitsarsenal", "No Limits Arsenal", "1.0.6")]
    public class NoLimitsArsenalPlugin : BaseUnityPlugin
    {
        public static NoLimitsArsenalPlugin Instance;
        /// <summary>
        /// Static so the patch classes can read the toggles directly; both default to true unless
        /// the config file already holds a value.
        /// </summary>
        public static BepInEx.Configuration.ConfigEntry<bool> InfiniteMobSouls;
        public static BepInEx.Configuration.ConfigEntry<bool> RestockPurchasedWeapons;
        
        /// <summary>
        /// Gates OnGUI; flipped by the hotkey in Update and cleared by the close button in
        /// DrawWindow.
        /// </summary>
        private bool showMenu = false;
        private Rect windowRect = new Rect(60, 60, 420, 360);
        /// <summary>
        /// Cursor state captured when the menu opens and written back on either close path, so the
        /// game gets back whatever lock and visibility it had.
        /// </summary>
        private CursorLockMode prevLockMode = CursorLockMode.None;
        private bool prevCursorVisible = true;

        // UI Cosmetic Styles
        private GUIStyle winStyle;
        private GUIStyle headerStyle;
        private GUIStyle labelStyle;
        private GUIStyle subLabelStyle;
        private GUIStyle toggleStyle;
        private GUIStyle btnStyle;
        private Texture2D winBg;
        /// <summary>
        /// Styles are built lazily on the first OnGUI call because Unity only allows GUI.skin to be
        /// used inside OnGUI.
        /// </summary>
        private bool stylesInit = false;

        void Awake()
        {
            Instance = this;

            // Bind returns the value already stored in the plugin's config file if there is one,
            // so the default only applies the first time.
            InfiniteMobSouls = Config.Bind("Gameplay", "InfiniteMobSouls", true, "Removes the drop cap on mob souls. Normal combat enemies drop soul spheres indefinitely. Gnomes do not drop souls. / Бесконечный фарм душ с боевых мобов (с гномов души не падают)");
            RestockPurchasedWeapons = Config.Bind("Shop", "RestockPurchasedWeapons", true, "Allows purchased weapons (like shotguns) to naturally appear in future shops again with normal price and chance, and guarantees all duplicate copies spawn in truck / Оружие снова появляется в магазинах и гарантированно спавнится в траке");

            var harmony = new Harmony("com.modauthor.nolimitsarsenal");
            // PatchAll scans this assembly for every class marked HarmonyPatch, which covers the
            // patch classes below.
            harmony.PatchAll();

            Logger.LogInfo("No Limits Arsenal v1.0.6 loaded successfully!");
        }

        void Update()
        {
            // Open/Close on F1 or Insert
            if (Input.GetKeyDown(KeyCode.F1) || Input.GetKeyDown(KeyCode.Insert))
            {
                // The toggle makes one key press both open and close the menu; each branch must
                // mirror the other's cursor handling.
                showMenu = !showMenu;
                if (showMenu)
                {
                    prevLockMode = Cursor.lockState;
                    prevCursorVisible = Cursor.visible;
                    
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
                else
                {
                    Cursor.lockState = prevLockMode;
                    Cursor.visible = prevCursorVisible;
                    // Toggle changes made in the window are only written to disk here and by the
                    // close button, not every frame.
                    Config.Save();
                }
            }
        }

        void InitStyles()
        {
            if (stylesInit) return;

            // A 1x1 texture is enough for a solid background; the 0.95 alpha leaves the window
            // slightly see-through.
            winBg = new Texture2D(1, 1);
            winBg.SetPixel(0, 0, new Color(0.09f, 0.08f, 0.14f, 0.95f));
            winBg.Apply();

            winStyle = new GUIStyle(GUI.skin.window);
            winStyle.normal.background = winBg;
            winStyle.onNormal.background = winBg;
            winStyle.normal.textColor = Color.white;
            winStyle.padding = new RectOffset(16, 16, 16, 16);

            headerStyle = new GUIStyle(GUI.skin.label);
            headerStyle.fontSize = 14;
            headerStyle.fontStyle = FontStyle.Bold;
            headerStyle.normal.textColor = new Color(0.95f, 0.45f, 1f);

            labelStyle = new GUIStyle(GUI.skin.label);
            labelStyle.fontSize = 12;
            labelStyle.normal.textColor = Color.white;

            subLabelStyle = new GUIStyle(GUI.skin.label);
            subLabelStyle.fontSize = 11;
            subLabelStyle.normal.textColor = new Color(0.72f, 0.75f, 0.82f);

            toggleStyle = new GUIStyle(GUI.skin.toggle);
            toggleStyle.fontSize = 12;
            toggleStyle.normal.textColor = Color.white;
            toggleStyle.onNormal.textColor = new Color(0.4f, 1f, 0.5f);

            btnStyle = new GUIStyle(GUI.skin.button);
            btnStyle.fontSize = 12;
            btnStyle.fontStyle = FontStyle.Bold;
            btnStyle.normal.textColor = Color.white;

            stylesInit = true;
        }

        void OnGUI()
        {
            if (!showMenu) return;
            InitStyles();
            // GUI.Window returns the rectangle after any dragging, and storing it back keeps the
            // window where the user left it across frames.
            windowRect = GUI.Window(889900, windowRect, DrawWindow, "No Limits Arsenal v1.0.6", winStyle);
        }

        void DrawWindow(int id)
        {
            GUILayout.BeginVertical();
            GUILayout.Space(6);
            
            GUILayout.Label("── ДУШИ С МОБОВ (INFINITE MOB SOULS) ──", headerStyle);
            // The toggle result is written to the entry every frame the window draws, so the
            // patches see the new value immediately.
            InfiniteMobSouls.Value = GUILayout.Toggle(InfiniteMobSouls.Value, " Бесконечные сферы-души с мобов", toggleStyle);
            GUILayout.Label("Снимает ванильный лимит (3 сферы) с боевых мобов. С гномов и летающих черепов сферы не падают.", subLabelStyle);

            GUILayout.Space(12);
            
            GUILayout.Label("── МАГАЗИН (WEAPONS RESTOCK & SPAWN) ──", headerStyle);
            RestockPurchasedWeapons.Value = GUILayout.Toggle(RestockPurchasedWeapons.Value, " Повторное появление оружия в магазинах", toggleStyle);
            GUILayout.Label("Купленное оружие (дробовик и др.) не пропадает из игры навсегда. Оно сможет снова появиться в следующем магазине по своей обычной цене, а все купленные копии гарантированно спавнятся в траке.", subLabelStyle);

            GUILayout.Space(16);
            // Repeats the close branch of Update so closing by button restores the cursor and
            // saves the config the same way as the hotkey.
            if (GUILayout.Button("Закрыть меню (F1)", btnStyle, GUILayout.Height(30)))
            {
                showMenu = false;
                Cursor.lockState = prevLockMode;
                Cursor.visible = prevCursorVisible;
                Config.Save();
            }

            GUILayout.EndVertical();
            // The very wide, 30-pixel-tall rectangle limits dragging to the strip along the top of
            // the window.
            GUI.DragWindow(new Rect(0, 0, 10000, 30));
        }

        /// <summary>
        /// Decides which enemies must not drop souls, first by components on the enemy or its
        /// children and then by name. A gnome or bang component always excludes. A tick is excluded
        /// while its anim has never been full, or, without an anim, while its stolen health is zero
        /// or less. When no component matches, the parent's enemyName is preferred over the object
        /// name and lowercased, so a name like "Banger" becomes "banger", contains "bang" and is
        /// excluded. Returns false when both arguments are null.
        /// </summary>
        public static bool IsExcludedEnemy(Enemy enemy, EnemyParent parent)
        {
            if (enemy == null && parent == null) return false;

            // Check Enemy Component types
            if (enemy != null)
            {
                if (enemy.GetComponent<EnemyGnome>() != null || enemy.GetComponentInChildren<EnemyGnome>() != null) return true;
                if (enemy.GetComponent<EnemyBang>() != null || enemy.GetComponentInChildren<EnemyBang>() != null) return true;

                EnemyTick tick = enemy.GetComponent<EnemyTick>() ?? enemy.GetComponentInChildren<EnemyTick>();
                if (tick != null)
                {
                    EnemyTickAnim anim = enemy.GetComponent<EnemyTickAnim>() ?? enemy.GetComponentInChildren<EnemyTickAnim>();
                    if (anim != null && !anim.hasBeenFull)
                    {
                        return true;
                    }
                    if (anim == null)
                    {
                        // stolenHealth is read by reflection through Traverse, which bypasses its
                        // access level; a missing field gives the int default.
                        int stolenHealth = Traverse.Create(tick).Field("stolenHealth").GetValue<int>();
                        if (stolenHealth <= 0) return true; // Exclude when no stolen health remains
                    }
                }
            }

            // Check Name strings
            string name = "";
            if (parent != null && !string.IsNullOrEmpty(parent.enemyName))
                name = parent.enemyName;
            else if (enemy != null && !string.IsNullOrEmpty(enemy.name))
                name = enemy.name;

            if (!string.IsNullOrEmpty(name))
            {
                string n = name.ToLowerInvariant();
                if (n.Contains("gnome") || n.Contains("banger") || n.Contains("bang"))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Loosens purchase limits on every item in the stats dictionary except power crystals,
        /// upgrades and anything whose name contains "Crystal". For any physical item, or one of
        /// the listed types, it sets the amount caps to 999, clears maxPurchase and sets
        /// maxAmountInShop to the purchase count plus one. For example, two shotguns bought gives a
        /// shop cap of 3, so it stays one above the count. Any exception is swallowed, which leaves
        /// items visited earlier changed and later ones untouched.
        /// </summary>
        public static void UnlockItemLimits()
        {
            try
            {
                if (StatsManager.instance == null || StatsManager.instance.itemDictionary == null) return;

                foreach (var kvp in StatsManager.instance.itemDictionary)
                {
                    Item item = kvp.Value;
                    if (item == null) continue;

                    // Skip power crystals and upgrades
                    if (item.itemType == SemiFunc.itemType.power_crystal ||
                        item.itemType == SemiFunc.itemType.player_upgrade ||
                        item.itemType == SemiFunc.itemType.item_upgrade)
                    {
                        continue;
                    }

                    // Skip soul crystals
                    if (!string.IsNullOrEmpty(item.name) && item.name.IndexOf("Crystal", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        continue;
                    }

                    // physicalItem on its own qualifies an item, even when its type is not in this
                    // list.
                    if (item.physicalItem ||
                        item.itemType == SemiFunc.itemType.gun ||
                        item.itemType == SemiFunc.itemType.melee ||
                        item.itemType == SemiFunc.itemType.weapon ||
                        item.itemType == SemiFunc.itemType.grenade ||
                        item.itemType == SemiFunc.itemType.mine ||
                        item.itemType == SemiFunc.itemType.tool ||
                        item.itemType == SemiFunc.itemType.cart ||
                        item.itemType == SemiFunc.itemType.pocket_cart ||
                        item.itemType == SemiFunc.itemType.tracker ||
                        item.itemType == SemiFunc.itemType.drone ||
                        item.itemType == SemiFunc.itemType.healthPack)
                    {
                        item.maxAmount = 999;
                        item.maxPurchase = false;
                        item.maxPurchaseAmount = 999;

                        // Restock: allow shop to roll unpurchased copies even if previously bought!
                        int purchased = SemiFunc.StatGetItemsPurchased(item.name);
                        // Recomputed on every call, so the cap tracks the latest purchase count
                        // rather than growing on repeated calls.
                        item.maxAmountInShop = purchased + 1;
                    }
                }
            }
            catch (Exception) { }
        }
    }

    // INFINITE MOB SOULS: Lifts the health-drop cap on Enemy Health
    [HarmonyPatch(typeof(EnemyParent), "Despawn")]
    public static class Patch_EnemyParent_Despawn
    {
        /// <summary>
        /// Runs before the game's Despawn. The private Enemy field is read by reflection, and
        /// EnemyHealth is taken from its Health field, falling back to a child component. Excluded
        /// enemies get spawning switched off. Other enemies are only re-armed when healthCurrent is
        /// zero or below, so an enemy despawning alive is left as the game set it.
        /// </summary>
        public static void Prefix(EnemyParent __instance)
        {
            if (__instance == null || !NoLimitsArsenalPlugin.InfiniteMobSouls.Value) return;
            try
            {
                Traverse parentTraverse = Traverse.Create(__instance);
                Enemy enemy = parentTraverse.Field("Enemy").GetValue<Enemy>();
                if (enemy == null) return;

                EnemyHealth health = Traverse.Create(enemy).Field("Health").GetValue<EnemyHealth>();
                if (health == null)
                {
                    health = enemy.GetComponentInChildren<EnemyHealth>();
                }
                if (health == null) return;

                if (NoLimitsArsenalPlugin.IsExcludedEnemy(enemy, __instance))
                {
                    health.spawnValuable = false;
                    return;
                }

                // Configure infinite spawns for standard enemies (only if currentHealth is <= 0)
                Traverse healthTraverse = Traverse.Create(health);
                int curHealth = healthTraverse.Field("healthCurrent").GetValue<int>();

                if (curHealth <= 0)
                {
                    health.spawnValuable = true;
                    health.spawnValuableMax = 999999; // lifts the cap of 3
                    // Resetting the private counter makes the raised maximum count from zero for
                    // this despawn, not from earlier drops.
                    healthTraverse.Field("spawnValuableCurrent").SetValue(0);
                    
                    // Set the vanilla valuable spawn timer to 15 seconds
                    parentTraverse.Field("valuableSpawnTimer").SetValue(15f);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[No Limits Arsenal] Error in Patch_EnemyParent_Despawn: " + e);
            }
        }
    }

    // Patch EnemyHealth.Awake to ensure spawnValuable is enabled immediately when spawned
    [HarmonyPatch(typeof(EnemyHealth), "Awake")]
    public static class Patch_EnemyHealth_Awake
    {
        /// <summary>
        /// Runs after the game's Awake. It looks for Enemy on the same object and then on its
        /// parents. With a null parent argument, the name check falls back to the object name only.
        /// If no Enemy is found, IsExcludedEnemy returns false, so spawning is switched on.
        /// </summary>
        public static void Postfix(EnemyHealth __instance)
        {
            if (__instance == null || !NoLimitsArsenalPlugin.InfiniteMobSouls.Value) return;
            try
            {
                Enemy e = __instance.GetComponent<Enemy>() ?? __instance.GetComponentInParent<Enemy>();
                if (NoLimitsArsenalPlugin.IsExcludedEnemy(e, null))
                {
                    __instance.spawnValuable = false;
                    return;
                }

                __instance.spawnValuable = true;
                __instance.spawnValuableMax = 999999; // lifts the cap of 3
                Traverse.Create(__instance).Field("spawnValuableCurrent").SetValue(0);
            }
            catch (Exception e)
            {
                Debug.LogError("[No Limits Arsenal] Error in Patch_EnemyHealth_Awake: " + e);
            }
        }
    }

    // RESTOCK & GUARANTEED TRUCK SPAWN: Unlock limits on item roll
    [HarmonyPatch(typeof(ShopManager), "GetAllItemsFromStatsManager")]
    public static class Patch_ShopManager_GetAllItemsFromStatsManager
    {
        /// <summary>
        /// The prefix changes limits before the game reads items from the stats manager, so the
        /// shop roll uses the updated caps.
        /// </summary>
        public static void Prefix(ShopManager __instance)
        {
            if (__instance == null || !NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value) return;
            NoLimitsArsenalPlugin.UnlockItemLimits();
        }
    }

    [HarmonyPatch(typeof(StatsManager), "ItemPurchase", new Type[] { typeof(string) })]
    public static class Patch_StatsManager_ItemPurchase
    {
        // The parameter must keep the name itemName because Harmony binds patch arguments by name.
        // It runs after the purchase has been counted, so the cap becomes the new count plus one.
        public static void Postfix(string itemName)
        {
            if (!NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value) return;
            NoLimitsArsenalPlugin.UnlockItemLimits();
        }
    }

    // GUARANTEED TRUCK SPAWN: Fix ItemManager.GetPurchasedItems bucket compression
    [HarmonyPatch(typeof(ItemManager), "GetPurchasedItems")]
    public static class Patch_ItemManager_GetPurchasedItems
    {
        /// <summary>
        /// Refreshes limits before the game builds its purchased list, so that list is built under
        /// the loosened caps.
        /// </summary>
        public static void Prefix(ItemManager __instance)
        {
            if (!NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value) return;
            NoLimitsArsenalPlugin.UnlockItemLimits();
        }

        /// <summary>
        /// Host only. It strips crystals from the real purchased list, then matches each purchased
        /// item to a volume of equal size in a copy of itemVolumes. Each matched volume is removed
        /// from the copy, so it can serve only one item. Unmatched items become extras, and each
        /// one gets a clone of the first non-null volume, resized and offset, appended to the real
        /// itemVolumes.
        /// </summary>
        public static void Postfix(ItemManager __instance)
        {
            if (__instance == null || !NoLimitsArsenalPlugin.RestockPurchasedWeapons.Value) return;
            if (SemiFunc.IsNotMasterClient()) return;

            try
            {
                if (__instance.purchasedItems == null || __instance.itemVolumes == null) return;

                // Remove power crystals and soul crystals from the truck!
                __instance.purchasedItems.RemoveAll(it => it != null && (it.itemType == SemiFunc.itemType.power_crystal || (!string.IsNullOrEmpty(it.name) && it.name.IndexOf("Crystal", StringComparison.OrdinalIgnoreCase) >= 0)));

                // Create shallow-copied working lists to avoid modifying the collection while enumerating
                List<ItemVolume> pool = new List<ItemVolume>(__instance.itemVolumes);
                List<Item> purchased = new List<Item>(__instance.purchasedItems);
                List<Item> extraItems = new List<Item>();

                foreach (Item item in purchased)
                {
                    if (item == null) continue;

                    if (item.itemType == SemiFunc.itemType.power_crystal)
                    {
                        continue;
                    }

                    // Consuming matches is what exposes duplicates: two items of one size and a
                    // single volume of that size leave the second item in extraItems.
                    int index = pool.FindIndex(v => v != null && v.itemVolume == item.itemVolume);
                    if (index >= 0)
                    {
                        pool.RemoveAt(index);
                    }
                    else
                    {
                        extraItems.Add(item);
                    }
                }

                // Fallback/Compressed duplicates: spawn copies next to the primary truck template!
                if (extraItems.Count == 0) return;

                // The template comes from the full itemVolumes list rather than the pool, so it
                // may be a volume already matched to an item.
                ItemVolume refVol = __instance.itemVolumes.Find(v => v != null);
                Vector3 p0 = refVol != null ? refVol.transform.position : Vector3.zero;
                Quaternion rot = refVol != null ? refVol.transform.rotation : Quaternion.identity;
                Transform parent = refVol != null ? refVol.transform.parent : null;

                int counter = 0;
                foreach (Item extra in extraItems)
                {
                    counter++;
                    GameObject go;
                    ItemVolume vol;

                    if (refVol != null)
                    {
                        // Instantiating with the template's parent keeps the clone in the same
                        // hierarchy; its position is then set explicitly.
                        go = UnityEngine.Object.Instantiate(refVol.gameObject, parent);
                        vol = go.GetComponent<ItemVolume>();
                    }
                    else
                    {
                        // Without a template, the new object is unparented and placed relative to
                        // the world origin, because p0 falls back to zero.
                        go = new GameObject("Mod_Extra_ItemVolume");
                        vol = go.AddComponent<ItemVolume>();
                    }

                    if (vol != null)
                    {
                        vol.itemVolume = extra.itemVolume;
                        // The x offset alternates sides and widens every second copy through
                        // integer division, while y rises with each copy and z cycles through
                        // three steps. Copy 1 gives (-0.35, 0.05, 0.1), copy 2 gives (0.35, 0.10,
                        // 0.2) and copy 3 gives (-0.70, 0.15, 0).
                        Vector3 offset = new Vector3((counter % 2 == 0 ? 0.35f : -0.35f) * ((counter + 1) / 2), 0.05f * counter, 0.1f * (counter % 3));
                        go.transform.position = p0 + offset;
                        go.transform.rotation = rot;
                        // New volumes go into the instance's real list, so later readers of
                        // itemVolumes see them; an exception partway through keeps the volumes
                        // already added.
                        __instance.itemVolumes.Add(vol);
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
