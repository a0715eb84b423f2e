// Stand-in for MonoMod's hook events On.RoR2.* and IL.RoR2.*, applied with Harmony.
using System.Reflection;
using System.Runtime.CompilerServices;
using HarmonyLib;
using MonoMod.Cil;

namespace On
{
    static class Hooks
    {
        static readonly Dictionary<MethodBase, Delegate> onHooks = new(), ilHooks = new();
        static readonly HashSet<(MethodBase, object)> running = new();

        // One hook of each kind per method, named by the event.
        public static void Add(Type type, Delegate hook, [CallerMemberName] string name = "")
        {
            var method = AccessTools.Method(type, name);
            var isIL = hook is ILContext.Manipulator;
            (isIL ? ilHooks : onHooks).Add(method, hook);
            var patch = new HarmonyMethod(typeof(Hooks), isIL ? nameof(Transpiler) : nameof(Prefix));
            new Harmony("stubs").Patch(method, isIL ? null : patch, transpiler: isIL ? patch : null);
        }

        // Runs the On hook in place of the method; its orig re-enters and runs the body.
        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            // A call on a method and instance that is already running skips the hook and runs the
            // body. In MonoMod, a call from inside the body would pass through the hook again.
            if (!running.Add((__originalMethod, __instance)))
            {
                return true;
            }
            try
            {
                var hook = onHooks[__originalMethod];
                var orig = Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, (MethodInfo)__originalMethod);
                hook.DynamicInvoke([orig, .. __originalMethod.IsStatic ? __args : __args.Prepend(__instance)]);
            }
            finally
            {
                running.Remove((__originalMethod, __instance));
            }
            return false;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var context = new ILContext(instructions.ToList());
            ((ILContext.Manipulator)ilHooks[original])(context);
            return context.Instrs;
        }
    }
}

namespace On.RoR2
{
    using Game = global::RoR2;

    public static class ItemCatalog
    {
        public delegate void orig_DefineItems();
        public delegate void hook_DefineItems(orig_DefineItems orig);
        /// <summary>
        /// Unsubscribing does nothing here, unlike MonoMod, where removing the handler undoes the
        /// hook.
        /// </summary>
        public static event hook_DefineItems DefineItems { add => Hooks.Add(typeof(Game.ItemCatalog), value); remove { } }
    }

    public static class CharacterBody
    {
        public delegate void orig_OnInventoryChanged(Game.CharacterBody self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, Game.CharacterBody self);
        public static event hook_OnInventoryChanged OnInventoryChanged { add => Hooks.Add(typeof(Game.CharacterBody), value); remove { } }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(Game.HealthComponent self, Game.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, Game.HealthComponent self, Game.DamageInfo damageInfo);
        public static event hook_TakeDamage TakeDamage { add => Hooks.Add(typeof(Game.HealthComponent), value); remove { } }
    }
}

namespace IL.RoR2
{
    using On;

    public static class CharacterBody
    {
        public static event ILContext.Manipulator RecalculateStats { add => Hooks.Add(typeof(global::RoR2.CharacterBody), value); remove { } }
    }

    public static class HealthComponent
    {
        public static event ILContext.Manipulator TakeDamage { add => Hooks.Add(typeof(global::RoR2.HealthComponent), value); remove { } }
    }
}
