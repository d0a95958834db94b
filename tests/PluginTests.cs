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
    private const string Focus = "[Debug  :SummonFocusFire - Stand-A-Lone] [FOCUS] ";
    private readonly StringWriter log = new StringWriter();

    public PluginTests()
    {
        Console.SetOut(log);
        Scene();
    }

    private const string Cfg = "BepInEx/config/com.dradalio.summonfocusfire.cfg";

    private static void Configure(string line)
    {
        Directory.CreateDirectory("BepInEx/config");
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
        Object.Destroy(Manager);
        Hit(Player, Enemy);
        Assert.Null(TargetOf(Ally));
    }
}
