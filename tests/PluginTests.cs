/*
 * Drives the plugin through Host's helpers and checks it by reading the captured console log and
 * the allies' AI targets. The constructor sends Console output into a StringWriter and then builds
 * a scene, so the plugin's load line is already captured when a test starts. Tests that loop over
 * cases call Scene again for each case so every case starts fresh. Configure writes a config file,
 * builds a scene and deletes the file at once; the stub ConfigFile reads only when it is
 * constructed, so later scenes fall back to the defaults.
 */
using System;
using System.IO;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static Host;
using Object = UnityEngine.Object;

// Runs the plugin through the example's host. The stand-ins keep static state, so the tests stay
// in one class, which xunit runs one test at a time.
public class PluginTests
{
    /// <summary>
    /// The stub LogDebug writes "[Debug  :" plus the source name and "] ", and the plugin's
    /// messages begin with the [FOCUS] tag; assertions append the message text to this prefix.
    /// </summary>
    private const string Focus = "[Debug  :SummonFocusFire - Stand-A-Lone] [FOCUS] ";
    private readonly StringWriter log = new StringWriter();

    public PluginTests()
    {
        // This must come before Scene, or the load line checked in LoadLogsAndReadsTheConfigFile
        // would go to the real console.
        Console.SetOut(log);
        Scene();
    }

    private const string Cfg = "BepInEx/config/com.dradalio.summonfocusfire.cfg";

    private static void Configure(string line)
    {
        Directory.CreateDirectory("BepInEx/config");
        // The section header makes the stub store the line's key as FocusFire.<key>, which is what
        // a Bind under the FocusFire section looks up.
        File.WriteAllText(Cfg, "[FocusFire]\n" + line);
        Scene();
        File.Delete(Cfg);
    }

    private static void FireAndHit(CharacterBody victim)
    {
        Fire();
        Hit(Player, victim);
    }

    // Someone else changes whom the ally attacks.
    private static void Retarget() => Ally.master.GetComponent<BaseAI>().currentEnemy = new BaseAI.Target();

    [Fact]
    public void LoadLogsAndReadsTheConfigFile()
    {
        Assert.Contains("[Info   :SummonFocusFire - Stand-A-Lone] Summon Focus Fire - Stand-A-Lone 0.0.1 loaded", log.ToString());
        Configure("Enabled = false");
        FireAndHit(Enemy);
        Assert.Null(TargetOf(Ally));
    }

    [Fact]
    public void PrimaryHitFocusesOwnedAlliesInRange()
    {
        FireAndHit(Enemy);
        Assert.Same(Enemy.gameObject, TargetOf(Ally));
        Assert.Null(TargetOf(Turret));
        Assert.Contains(Focus + "CommandoBody directed 1 owned AI allies.", log.ToString());
    }

    [Fact]
    public void OrdersHoldUntilTimeOwnerOrTargetIsGone()
    {
        // Each case ends the order in a different way: 8 s pass, the owner's master is destroyed,
        // or the target is destroyed. Before the end, a Retarget is overwritten by the next tick,
        // and after it the new empty target stays.
        foreach (Action end in new Action[] { () => Tick(8f), () => Object.Destroy(Player.master.gameObject), () => Object.Destroy(Enemy.gameObject) })
        {
            Scene();
            FireAndHit(Enemy);
            Retarget();
            Tick(0.06f);
            Assert.Same(Enemy.gameObject, TargetOf(Ally));
            end();
            Retarget();
            Tick(0.06f);
            Assert.Null(TargetOf(Ally));
        }
    }

    [Fact]
    public void UnloadRemovesTheHook()
    {
        Fire();
        // The stub Destroy sends OnDestroy to Manager's components, which is where the hook has to
        // come off.
        Object.Destroy(Manager);
        Hit(Player, Enemy);
        Assert.Null(TargetOf(Ally));
    }

    [Fact]
    public void HitsThatFailACheckOrderNobody()
    {
        // Each case breaks one condition of a focusing hit: no active server, an owner without a
        // player controller, an ally as the victim, a heavier hit, and an extra GameObject
        // argument.
        foreach (Action hit in new Action[]
        {
            () => { NetworkServer.active = false; Hit(Player, Enemy); },
            () => { Object.Destroy(Player.master.GetComponent<PlayerCharacterMasterController>()); Hit(Player, Enemy); },
            () => Hit(Player, Ally),
            () => Hit(Player, Enemy, 100f),
            () => Hit(Player, Enemy, 1f, new GameObject("Bullet")),
        })
        {
            Scene();
            Fire();
            hit();
            Assert.Null(TargetOf(Ally));
        }
    }

    private class Shot { }
    private class Burst : Shot { }

    [Fact]
    public void PrimaryUseIsAStockDropWindowOrTheActivationState()
    {
        // The first scan opened no window, and a stock drop's window is shut 0.35 s later.
        Hit(Player, Enemy);
        Fire();
        Tick(0.4f);
        Hit(Player, Enemy);
        Assert.Null(TargetOf(Ally));
        // Still open 0.26 s later, for an attacker object whose body is on its parent.
        Fire();
        Tick(0.26f);
        // The attacker is a child of the player's object, so the body must be found by looking up
        // the parent chain.
        Enemy.healthComponent.TakeDamage(new DamageInfo { attacker = new GameObject("Muzzle") { parent = Player.gameObject }, damage = 1f });
        Assert.Same(Enemy.gameObject, TargetOf(Ally));
        // No stock drop, but a state machine runs a subclass of the activation state.
        Player.skillLocator.primary.skillDef.activationState.stateType = typeof(Shot);
        Tick(0.4f);
        Player.gameObject.AddComponent<EntityStateMachine>().state = new Burst();
        CharacterBody wisp = Spawn("Wisp", 10f, team: TeamIndex.Monster);
        Hit(Player, wisp);
        Assert.Same(wisp.gameObject, TargetOf(Ally));
    }

    [Fact]
    public void CooldownBlocksAndANewerHitReplacesTheOrder()
    {
        CharacterBody wisp = Spawn("Wisp", 10f, team: TeamIndex.Monster);
        FireAndHit(Enemy);
        // This hit comes at once and is blocked by the cooldown, so the order stays on Enemy.
        Hit(Player, wisp);
        Assert.Same(Enemy.gameObject, TargetOf(Ally));
        Tick(0.2f);
        FireAndHit(wisp);
        // The first order would end at 8.0 s, but the one from 0.2 s lasts until 8.2 s, so at 8.16
        // s the ally is still sent back to the wisp.
        Tick(7.9f);
        Retarget();
        Tick(0.06f);
        Assert.Same(wisp.gameObject, TargetOf(Ally));
    }

    [Fact]
    public void OnlyOwnedLivingAIAlliesInTheirKindsRangeAreOrdered()
    {
        CharacterMaster owner = Player.master;
        // Rejected here: a wisp owned by another character's master, a dead beetle, a drone whose
        // BaseAI was destroyed, and a beetle spawned at 170.
        Spawn("Wisp", 10f, Spawn("Huntress", 0f).master);
        Spawn("Beetle", 10f, owner).healthComponent.health = 0f;
        Object.Destroy(Spawn("Drone", 10f, owner).master.GetComponent<BaseAI>());
        // 50 m from the enemy: stationary allies are out of range, mobile ones in it.
        foreach (string name in new[] { "TURRET", "Polyp", "Flower", "Offshoot" })
            Spawn(name, 60f, owner);
        Spawn("Golem", 60f, owner, motor: false);
        Spawn("Golem", 60f, owner, motor: false).gameObject.AddComponent<Rigidbody>();
        Spawn("Flower", 50f, owner);
        Spawn("Beetle", 170f, owner);
        FireAndHit(Enemy);
        Assert.Contains(Focus + "CommandoBody directed 3", log.ToString());
    }

    [Fact]
    public void IncludeSettingsLeaveTheirKindAlone()
    {
        foreach (string kind in new[] { "Mobile", "Stationary" })
        {
            Configure("Include" + kind + "Allies = false");
            CharacterBody flower = Spawn("Flower", 50f, Player.master);
            FireAndHit(Enemy);
            // Turning off mobile allies leaves Ally without a target but still orders the flower,
            // and turning off stationary ones does the reverse.
            Assert.Equal(kind == "Mobile", TargetOf(Ally) == null);
            Assert.Equal(kind == "Stationary", TargetOf(flower) == null);
        }
    }

    private class Thrower { public void SetTarget(GameObject target) => throw new InvalidOperationException(); }

    [Fact]
    public void FailedTargetAssignmentsAreContained()
    {
        // A null enemy, a plain object and a Thrower whose SetTarget throws cannot be handed the
        // target. All four allies must still be counted as directed, and the unavailable message
        // must appear only once, not once for each failure.
        foreach (object enemy in new object[] { null, new object(), new Thrower() })
            Spawn("Beetle", 10f, Player.master).master.GetComponent<BaseAI>().currentEnemy = enemy;
        FireAndHit(Enemy);
        Assert.Contains(Focus + "CommandoBody directed 4", log.ToString());
        Assert.Single(log.ToString().Split('\n'), l => l.Contains(Focus + "AI target assignment unavailable"));
    }
}
