/*
 * On the server, this code watches each player's primary skill. When a player's hit on an enemy
 * looks like a direct primary-weapon hit, it orders that player's owned AI allies in range to
 * target the victim for a set time. FixedUpdate samples each player's primary stock every 0.05 s
 * to open a short "just fired" window, and records the activation state type of that skill.
 * OnDamage checks these through IsLikelyDirectPrimaryHit, applies a per-player cooldown, and
 * writes one Order for each qualifying ally. Later FixedUpdate scans re-apply live orders and drop
 * expired ones.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using RoR2;
using UnityEngine;

namespace SummonFocusFire
{
    [BepInPlugin("com.dradalio.summonfocusfire", "SummonFocusFire - Stand-A-Lone", "0.0.1")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// A focus order for one ally. Owner is the commanding player's master, and expires is a
        /// Time.fixedTime deadline.
        /// </summary>
        private sealed class Order
        {
            public CharacterMaster owner;
            public GameObject target;
            public float expires;
        }

        private ConfigEntry<bool> enabled, includeMobile, includeStationary;
        private ConfigEntry<float> mobileRadius, stationaryRadius, focusSeconds, commandCooldown;
        /// <summary>
        /// Keyed by ally master, so a newer hit from the owner replaces that ally's older order.
        /// lastCommand holds the fixedTime of each player's last accepted command.
        /// </summary>
        private readonly Dictionary<CharacterMaster, Order> orders = new Dictionary<CharacterMaster, Order>();
        private readonly Dictionary<CharacterMaster, float> lastCommand = new Dictionary<CharacterMaster, float>();
        private readonly Dictionary<CharacterMaster, PrimaryWindow> primaryWindows = new Dictionary<CharacterMaster, PrimaryWindow>();
        /// <summary>
        /// lastStock is the primary stock seen on the previous scan. expires is the fixedTime until
        /// which hits count as primary hits. activationType is the primary skill's activation state
        /// type.
        /// </summary>
        private sealed class PrimaryWindow { public int lastStock; public float expires; public Type activationType; }
        /// <summary>
        /// Throttles FixedUpdate work to once per 0.05 s of fixed time.
        /// </summary>
        private float nextScan;
        private void Awake()
        {
            enabled = Config.Bind("FocusFire","Enabled",true,"Server-authoritative player-owned ally focus fire.");
            includeMobile = Config.Bind("FocusFire","IncludeMobileAllies",true,"Allow mobile AI allies to pursue designated targets.");
            includeStationary = Config.Bind("FocusFire","IncludeStationaryAllies",true,"Only command stationary AI allies if target is already in attack range.");
            mobileRadius = Config.Bind("FocusFire","MobilePursuitRadiusMeters",150f,"Maximum distance between a mobile ally and the designated target.");
            stationaryRadius = Config.Bind("FocusFire","StationaryAttackRangeMeters",45f,"Conservative range gate for stationary AI; does not change weapon range.");
            focusSeconds = Config.Bind("FocusFire","FocusDurationSeconds",8f,"Duration of a focus-fire order after a qualifying hit.");
            commandCooldown = Config.Bind("FocusFire","CommandCooldownSeconds",0.15f,"Rate-limit commands from rapid-fire primaries.");
            // The hook wraps TakeDamage and is removed in OnDestroy, so the handler does not
            // outlive the plugin.
            On.RoR2.HealthComponent.TakeDamage += OnDamage;
            Logger.LogInfo("Summon Focus Fire - Stand-A-Lone 0.0.1 loaded (experimental primary-hit classifier).");
        }
        private void OnDestroy() => On.RoR2.HealthComponent.TakeDamage -= OnDamage;

        private void FixedUpdate()
        {
            // Runs only on the server, where damage and AI are handled.
            if (!UnityEngine.Networking.NetworkServer.active || !enabled.Value || UnityEngine.Time.fixedTime < nextScan) return;
            nextScan = UnityEngine.Time.fixedTime + 0.05f;
            foreach (CharacterMaster p in CharacterMaster.readOnlyInstancesList)
            {
                if (!p || !p.GetComponent<PlayerCharacterMasterController>()) continue;
                CharacterBody body = p.GetBody();
                if (!body || !body.skillLocator || !body.skillLocator.primary) continue;
                RoR2.GenericSkill primary = body.skillLocator.primary;
                // On first sighting, the current stock is used as the baseline, so no false drop
                // is detected.
                PrimaryWindow w; if (!primaryWindows.TryGetValue(p, out w)) { w = new PrimaryWindow { lastStock = primary.stock }; primaryWindows[p] = w; }
                // A stock drop means the primary spent a charge. For example, stock 3 → 2 at
                // fixedTime 10.00 opens the window until 10.35. A rise from recharge only updates
                // lastStock.
                if (primary.stock < w.lastStock) w.expires = UnityEngine.Time.fixedTime + 0.35f;
                w.lastStock = primary.stock;
                if (primary.skillDef != null && primary.skillDef.activationState.stateType != null) w.activationType = primary.skillDef.activationState.stateType;
            }
            // Expired keys are collected in a separate list because removing from a dictionary
            // while enumerating it throws.
            List<CharacterMaster> expired = new List<CharacterMaster>();
            foreach (var kv in orders)
            {
                // An order ends if the ally, owner or target is destroyed, or if its deadline has
                // passed. Otherwise the target is re-applied on every scan so the AI keeps it.
                if (!kv.Key || !kv.Value.owner || !kv.Value.target || UnityEngine.Time.fixedTime > kv.Value.expires) expired.Add(kv.Key);
                else ApplyTarget(kv.Key, kv.Value.target);
            }
            foreach (CharacterMaster key in expired) orders.Remove(key);
        }

        private void OnDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent victim, DamageInfo info)
        {
            // The original damage runs first and is not altered; the plugin only reacts to it.
            orig(victim, info);
            if (!UnityEngine.Networking.NetworkServer.active || !enabled.Value || !victim || !victim.body || info == null || !info.attacker) return;
            // The attacker object may be a child of the body, so the parent is searched as a
            // fallback.
            CharacterBody attacker = info.attacker.GetComponent<CharacterBody>() ?? info.attacker.GetComponentInParent<CharacterBody>();
            if (!attacker || !attacker.master || !attacker.master.GetComponent<PlayerCharacterMasterController>()) return;
            // Ignores dead victims and hits on the attacker's own team.
            if (!victim.alive || victim.body.teamComponent == null || attacker.teamComponent == null || victim.body.teamComponent.teamIndex == attacker.teamComponent.teamIndex) return;
            if (!IsLikelyDirectPrimaryHit(attacker, info)) return;
            // The timestamp is updated only when a command is accepted. With a 0.15 s cooldown, a
            // hit at 5.00 is accepted, one at 5.10 is ignored, and one at 5.16 is accepted.
            float last; if (lastCommand.TryGetValue(attacker.master, out last) && UnityEngine.Time.fixedTime - last < commandCooldown.Value) return;
            lastCommand[attacker.master] = UnityEngine.Time.fixedTime;

            int commanded = 0;
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                // Only minions owned by the attacking player count, never the player's own master.
                if (!master || master == attacker.master || !master.minionOwnership || master.minionOwnership.ownerMaster != attacker.master) continue;
                CharacterBody body = master.GetBody();
                if (!body || !body.healthComponent || !body.healthComponent.alive) continue;
                RoR2.CharacterAI.BaseAI ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
                if (!ai) continue;
                bool stationary = IsStationary(master, body);
                if ((stationary && !includeStationary.Value) || (!stationary && !includeMobile.Value)) continue;
                float radius = stationary ? stationaryRadius.Value : mobileRadius.Value;
                // Compares squared distances; for example, a 150 m mobile radius becomes 22500.
                if ((body.corePosition - victim.body.corePosition).sqrMagnitude > radius * radius) continue;
                // Overwrites any earlier order for this ally with the new target and a fresh
                // deadline.
                orders[master] = new Order { owner = attacker.master, target = victim.body.gameObject, expires = UnityEngine.Time.fixedTime + focusSeconds.Value };
                ApplyTarget(master, victim.body.gameObject);
                commanded++;
            }
            if (commanded > 0) Logger.LogDebug("[FOCUS] " + attacker.name + " directed " + commanded + " owned AI allies.");
        }

        private bool IsLikelyDirectPrimaryHit(CharacterBody attacker, DamageInfo info)
        {
            // A player not yet scanned by FixedUpdate has no window, so the hit is rejected.
            PrimaryWindow w; if (!primaryWindows.TryGetValue(attacker.master, out w)) return false;
            bool tracked = UnityEngine.Time.fixedTime <= w.expires;
            bool activeType = false;
            // activeType becomes true if any state machine on the attacker runs a state assignable
            // to the primary's activation type. This covers primaries that are firing without a
            // stock drop.
            if (w.activationType != null)
                foreach (EntityStateMachine esm in attacker.GetComponents<EntityStateMachine>())
                    if (esm != null && esm.state != null && w.activationType.IsAssignableFrom(esm.state.GetType())) activeType = true;
            if (!tracked && !activeType) return false;
            // Only hits with no inflictor, or with the attacker's own body as inflictor, qualify.
            // Hits delivered through another object are excluded.
            return info.inflictor == null || info.inflictor == attacker.gameObject;
        }

        private static bool IsStationary(CharacterMaster master, CharacterBody body)
        {
            // Name keywords are checked first. Failing those, a body with neither a CharacterMotor
            // nor a Rigidbody counts as stationary.
            string n = (master.name + " " + body.name).ToLowerInvariant();
            if (n.Contains("turret") || n.Contains("polyp") || n.Contains("flower") || n.Contains("offshoot")) return true;
            return body.characterMotor == null && body.GetComponent<UnityEngine.Rigidbody>() == null;
        }

        private void ApplyTarget(CharacterMaster master, GameObject target)
        {
            if (!master || !target) return;
            RoR2.CharacterAI.BaseAI ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (!ai) return;
            try
            {
                // Uses reflection to look for a public instance SetTarget(GameObject) on the
                // runtime type of currentEnemy. If currentEnemy is null or no such method exists,
                // nothing is changed. Exceptions are logged at debug level and swallowed, so
                // FixedUpdate and damage handling continue.
                object enemy = ai.currentEnemy; if (enemy == null) return;
                MethodInfo method = enemy.GetType().GetMethod("SetTarget", BindingFlags.Instance | BindingFlags.Public, null, new Type[] { typeof(GameObject) }, null);
                if (method != null) method.Invoke(enemy, new object[] { target });
            }
            catch (Exception ex) { Logger.LogDebug("[FOCUS] AI target assignment unavailable: " + ex.Message); }
        }
    }
}
