// Stand-in for the game's assembly: the RoR2 types the plugin reads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex { Player, Monster }

    public class CharacterMaster : MonoBehaviour
    {
        /// <summary>
        /// Masters are added in Awake and never removed here, so destroyed masters stay listed,
        /// unlike the game, which drops a master from this list when it is disabled.
        /// </summary>
        public static readonly List<CharacterMaster> readOnlyInstancesList = new List<CharacterMaster>();
        public CharacterBody body;
        public MinionOwnership minionOwnership => GetComponent<MinionOwnership>();
        public CharacterBody GetBody() => body;
        private void Awake() => readOnlyInstancesList.Add(this);
    }

    public class PlayerCharacterMasterController : MonoBehaviour { }
    public class MinionOwnership : MonoBehaviour { public CharacterMaster ownerMaster; }

    public class CharacterBody : MonoBehaviour
    {
        public CharacterMaster master;
        public Vector3 corePosition;
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
    }

    public class CharacterMotor : MonoBehaviour { }
    public class TeamComponent : MonoBehaviour { public TeamIndex teamIndex; }
    public class SkillLocator : MonoBehaviour { public GenericSkill primary => GetComponent<GenericSkill>(); }
    public class GenericSkill : MonoBehaviour { public int stock; public SkillDef skillDef; }
    public class SkillDef { public SerializableEntityStateType activationState; }
    public struct SerializableEntityStateType { public Type stateType; }
    public class EntityStateMachine : MonoBehaviour { public object state; }
    public class DamageInfo { public GameObject attacker, inflictor; public float damage; }

    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public bool alive => health > 0f;
        public CharacterBody body => GetComponent<CharacterBody>();

        /// <summary>
        /// TakeDamage here only runs the hook chain and subtracts the damage, with none of the
        /// game's armor, barrier or death handling.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo) =>
            On.RoR2.HealthComponent.Run(this, damageInfo, (self, info) => self.health -= info.damage);
    }
}

namespace RoR2.CharacterAI
{
    public class BaseAI : MonoBehaviour
    {
        // Typed as object so that a host may hand in another enemy object, or none.
        public object currentEnemy = new Target();

        public class Target
        {
            public GameObject gameObject;
            public void SetTarget(GameObject newTarget) => gameObject = newTarget;
        }
    }
}
