/*
 * Tests the mob-soul patches. The EnemyHealth Awake patch lifts the cap on valuable spawns, or
 * switches them off for excluded enemies. The Despawn patch lets a killed regular enemy drop an
 * orb every time. IsExcludedEnemy is checked directly: gnomes, bangers and ticks that have not fed
 * are excluded, matched by component or by enemy name. Enemies are built in the game's order,
 * because the health's Awake runs the moment it is added and may already decide exclusion.
 */
using System;
using NoLimitsArsenalMod;
using UnityEngine;
using Xunit;

public class SoulsTests : HostTests
{
    // An enemy as the game spawns one: its components, then its health, under an EnemyParent.
    static EnemyParent Spawn(string objectName, string enemyName = null, Action<GameObject> addParts = null)
    {
        var body = new GameObject(objectName);
        var enemy = body.AddComponent<Enemy>();
        addParts?.Invoke(body);
        enemy.Health = body.AddComponent<EnemyHealth>();
        var parent = new GameObject("Enemy Parent").AddComponent<EnemyParent>();
        parent.enemyName = enemyName;
        parent.Enemy = enemy;
        return parent;
    }

    static int KillFiveTimes(EnemyParent parent)
    {
        for (int i = 0; i < 5; i++)
        {
            // Health at 0 marks the despawn as a death. With health left, Despawn keeps the
            // enemy's values, as EnemyDespawnedAliveKeepsItsValues shows.
            parent.Enemy.Health.healthCurrent = 0;
            parent.Despawn();
        }
        return parent.orbsDropped;
    }

    [Fact]
    public void RegularEnemyDropsAnOrbEveryDeathButExcludedOnesDropNone()
    {
        var regular = Spawn("Enemy - Robe");
        // Five deaths give five orbs, one per death, and each death leaves the orb timer at 15
        // seconds.
        Assert.Equal(5, KillFiveTimes(regular));
        Assert.Equal(15f, regular.valuableSpawnTimer);

        // One tells from its components as it spawns, the other from its enemyName at despawn.
        var excluded = new[] { Spawn("Enemy", addParts: o => o.AddComponent<EnemyGnome>()), Spawn("Enemy", "Banger") };
        foreach (var parent in excluded)
        {
            // An excluded enemy drops nothing on any death, and its health has spawnValuable
            // switched off.
            Assert.Equal(0, KillFiveTimes(parent));
            Assert.False(parent.Enemy.Health.spawnValuable);
        }

        // With the setting off, the game's own cap of 3 ends the drops after the third death.
        With(NoLimitsArsenalPlugin.InfiniteMobSouls, false, () => Assert.Equal(3, KillFiveTimes(Spawn("Enemy - Robe"))));
    }

    [Fact]
    public void EnemyDespawnedAliveKeepsItsValues()
    {
        var parent = Spawn("Enemy - Robe");
        var health = parent.Enemy.Health;
        health.spawnValuableCurrent = 2;
        parent.Despawn();
        // Despawned alive: the count of 2 is untouched, the timer stays 0 and no orb is dropped.
        Assert.Equal((2, 0f, 0), (health.spawnValuableCurrent, parent.valuableSpawnTimer, parent.orbsDropped));
    }

    [Fact]
    public void ExcludedEnemyRules()
    {
        static Enemy Make(string name, Action<GameObject> addParts)
        {
            var body = new GameObject(name);
            addParts(body);
            return body.AddComponent<Enemy>();
        }
        static void Child<T>(GameObject o) where T : Component, new()
        {
            new GameObject("child").AddComponent<T>().transform.parent = o.transform;
        }

        // A gnome or bang component on a child object is found as well as one on the enemy itself.
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", Child<EnemyGnome>), null));
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", Child<EnemyBang>), null));
        // A tick is excluded unless it has fed. Its anim on a child with hasBeenFull unset counts
        // as not fed, the flag set counts as fed, and a bare tick is judged by stolenHealth, where
        // 0 excludes it and 10 does not.
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", o => { o.AddComponent<EnemyTick>(); Child<EnemyTickAnim>(o); }), null));
        Assert.False(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", o => { o.AddComponent<EnemyTick>(); o.AddComponent<EnemyTickAnim>().hasBeenFull = true; }), null));
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", o => o.AddComponent<EnemyTick>()), null));
        Assert.False(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("a", o => o.AddComponent<EnemyTick>().stolenHealth = 10), null));

        var parent = new GameObject("parent").AddComponent<EnemyParent>();
        parent.enemyName = "Robe";
        // The enemyName wins over the object name: "Robe" is not excluded even on an object named
        // "Gnome".
        Assert.False(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("Gnome", o => { }), parent));
        parent.enemyName = "GNOME";
        // Names match without regard to case, and a null enemy is allowed when the parent carries
        // the name.
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(null, parent));
        parent.enemyName = "";
        // With an empty enemyName, the object name "Big Bang" decides, and it is excluded.
        Assert.True(NoLimitsArsenalPlugin.IsExcludedEnemy(Make("Big Bang", o => { }), parent));
        // With no enemy and no parent there is nothing to match, so the result is false rather
        // than an exception.
        Assert.False(NoLimitsArsenalPlugin.IsExcludedEnemy(null, null));
    }

    [Fact]
    public void AwakePatchLiftsTheCapOrSwitchesExcludedEnemiesOff()
    {
        var regular = new GameObject("Enemy - Robe").AddComponent<EnemyHealth>();
        // A regular enemy's cap on valuable spawns is raised to 999999 as its health wakes.
        Assert.Equal((true, 999999), (regular.spawnValuable, regular.spawnValuableMax));

        // The gnome tells from the Enemy on the health's parent object.
        var gnome = new GameObject("Enemy");
        gnome.AddComponent<Enemy>();
        gnome.AddComponent<EnemyGnome>();
        var health = new GameObject("Health");
        health.transform.parent = gnome.transform;
        // The Enemy and gnome sit on the health's parent object, so the Awake patch must search
        // upward to exclude it.
        Assert.False(health.AddComponent<EnemyHealth>().spawnValuable);

        With(NoLimitsArsenalPlugin.InfiniteMobSouls, false, () =>
            Assert.Equal(3, new GameObject("Enemy - Robe").AddComponent<EnemyHealth>().spawnValuableMax));
    }
}
