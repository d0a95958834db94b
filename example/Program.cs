// Plays the host's part: loads the plugin as BepInEx's loader does, then runs a small game world
// on the stand-ins in stubs/ and lands one primary hit.
using System;
using RoR2;
using RoR2.CharacterAI;
using SummonFocusFire;
using UnityEngine;
using UnityEngine.Networking;

Host.Scene();
Host.Fire();
Host.Hit(Host.Player, Host.Enemy);
foreach (CharacterBody ally in new[] { Host.Ally, Host.Turret })
{
    GameObject target = Host.TargetOf(ally);
    Console.WriteLine(ally.name + " targets " + (target ? target.name : "nobody"));
}

public static class Host
{
    public static GameObject Manager;
    public static CharacterBody Player, Ally, Turret, Enemy;

    // Loads the plugin on a fresh world: a player, a mobile ally near the enemy and a turret ally
    // out of its range; then runs one scan, which records the player's primary stock.
    public static void Scene()
    {
        if (Manager) UnityEngine.Object.Destroy(Manager);
        CharacterMaster.readOnlyInstancesList.Clear();
        Time.fixedTime = 0f;
        NetworkServer.active = true;
        Manager = new GameObject("BepInEx_Manager");
        Manager.AddComponent<Plugin>();
        Player = Spawn("Commando", 0f);
        Ally = Spawn("Beetle", 20f, Player.master);
        Turret = Spawn("Turret", 100f, Player.master);
        Enemy = Spawn("Lemurian", 10f, team: TeamIndex.Monster);
        Tick(0.1f);
    }

    // Owned: an ally with an AI; else, on the player team: a player with a primary skill.
    public static CharacterBody Spawn(string name, float x, CharacterMaster owner = null, bool motor = true, TeamIndex team = TeamIndex.Player)
    {
        GameObject m = new GameObject(name + "Master"), b = new GameObject(name + "Body");
        CharacterBody body = b.AddComponent<CharacterBody>();
        body.master = m.AddComponent<CharacterMaster>();
        body.master.body = body;
        body.corePosition = new Vector3(x, 0f, 0f);
        b.AddComponent<TeamComponent>().teamIndex = team;
        b.AddComponent<HealthComponent>().health = 100f;
        if (motor) b.AddComponent<CharacterMotor>();
        if (owner)
        {
            m.AddComponent<MinionOwnership>().ownerMaster = owner;
            m.AddComponent<BaseAI>();
        }
        else if (team == TeamIndex.Player)
        {
            m.AddComponent<PlayerCharacterMasterController>();
            b.AddComponent<SkillLocator>();
            b.AddComponent<GenericSkill>().stock = 4;
            body.skillLocator.primary.skillDef = new SkillDef();
        }
        return body;
    }

    // In 0.02 s fixed steps.
    public static void Tick(float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / 0.02f); i++)
        {
            Time.fixedTime += 0.02f;
            Manager.SendMessage("FixedUpdate");
        }
    }

    // Long enough for a scan to see the stock drop.
    public static void Fire()
    {
        Player.skillLocator.primary.stock--;
        Tick(0.06f);
    }

    public static void Hit(CharacterBody attacker, CharacterBody victim, float damage = 1f, GameObject inflictor = null) =>
        victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker.gameObject, inflictor = inflictor, damage = damage });

    public static GameObject TargetOf(CharacterBody ally) => ((BaseAI.Target)ally.master.GetComponent<BaseAI>().currentEnemy).gameObject;
}
