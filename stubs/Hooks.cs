// Stand-in for the generated On.* hook assembly: the one hook the plugin adds.
using DamageInfo = RoR2.DamageInfo;
using Victim = RoR2.HealthComponent;

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(Victim self, DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, Victim self, DamageInfo damageInfo);

        public static event hook_TakeDamage TakeDamage;

        // The latest hook runs outermost; the original runs innermost.
        internal static void Run(Victim self, DamageInfo damageInfo, orig_TakeDamage original)
        {
            orig_TakeDamage call = original;
            if (TakeDamage != null)
                foreach (hook_TakeDamage hook in TakeDamage.GetInvocationList())
                {
                    orig_TakeDamage inner = call;
                    call = (s, d) => hook(inner, s, d);
                }
            call(self, damageInfo);
        }
    }
}
