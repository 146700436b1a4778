// Stand-in for MonoMod's generated hook events (On.*): each hooked game method of the stand-in
// game runs its chain, the hook added last outermost, with orig at the bottom being the game
// stand-in's own body.
using System;
using System.Collections.Generic;

namespace On
{
    internal static class HookChain
    {
        /// <summary>Wraps body in each hook in the order they were added, so the last one is outermost.</summary>
        internal static TOrig Compose<TOrig, THook>(List<THook> hooks, TOrig body, Func<THook, TOrig, TOrig> wrap)
        {
            foreach (var hook in hooks.ToArray()) body = wrap(hook, body);
            return body;
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public delegate void orig_PostModsInit(global::RainWorld self);
        public delegate void hook_PostModsInit(orig_PostModsInit orig, global::RainWorld self);
        public delegate void orig_OnModsDisabled(global::RainWorld self, global::ModManager.Mod[] newlyDisabledMods);
        public delegate void hook_OnModsDisabled(orig_OnModsDisabled orig, global::RainWorld self, global::ModManager.Mod[] newlyDisabledMods);
        public delegate void orig_UnloadResources(global::RainWorld self);
        public delegate void hook_UnloadResources(orig_UnloadResources orig, global::RainWorld self);
        private static readonly List<hook_OnModsInit> onModsInit = new List<hook_OnModsInit>();
        private static readonly List<hook_PostModsInit> postModsInit = new List<hook_PostModsInit>();
        private static readonly List<hook_OnModsDisabled> onModsDisabled = new List<hook_OnModsDisabled>();
        private static readonly List<hook_UnloadResources> unloadResources = new List<hook_UnloadResources>();
        /// <summary>
        /// Adding a hook here only appends it to a list, and removing it takes out the first
        /// matching entry. No detour is installed or undone as in MonoMod, so a change shows only
        /// at the next Invoke call.
        /// </summary>
        public static event hook_OnModsInit OnModsInit { add => onModsInit.Add(value); remove => onModsInit.Remove(value); }
        public static event hook_PostModsInit PostModsInit { add => postModsInit.Add(value); remove => postModsInit.Remove(value); }
        public static event hook_OnModsDisabled OnModsDisabled { add => onModsDisabled.Add(value); remove => onModsDisabled.Remove(value); }
        public static event hook_UnloadResources UnloadResources { add => unloadResources.Add(value); remove => unloadResources.Remove(value); }
        internal static void InvokeOnModsInit(global::RainWorld self, orig_OnModsInit body)
            => HookChain.Compose(onModsInit, body, (h, o) => s => h(o, s))(self);
        internal static void InvokePostModsInit(global::RainWorld self, orig_PostModsInit body)
            => HookChain.Compose(postModsInit, body, (h, o) => s => h(o, s))(self);
        internal static void InvokeOnModsDisabled(global::RainWorld self, global::ModManager.Mod[] mods, orig_OnModsDisabled body)
            => HookChain.Compose(onModsDisabled, body, (h, o) => (s, m) => h(o, s, m))(self, mods);
        internal static void InvokeUnloadResources(global::RainWorld self, orig_UnloadResources body)
            => HookChain.Compose(unloadResources, body, (h, o) => s => h(o, s))(self);
    }

    public static class Weapon
    {
        public delegate void orig_ctor(global::Weapon self, global::AbstractPhysicalObject abstractPhysicalObject, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::Weapon self, global::AbstractPhysicalObject abstractPhysicalObject, global::World world);
        public delegate void orig_Update(global::Weapon self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::Weapon self, bool eu);
        private static readonly List<hook_ctor> ctorHooks = new List<hook_ctor>();
        private static readonly List<hook_Update> updateHooks = new List<hook_Update>();
        public static event hook_ctor ctor { add => ctorHooks.Add(value); remove => ctorHooks.Remove(value); }
        public static event hook_Update Update { add => updateHooks.Add(value); remove => updateHooks.Remove(value); }
        internal static void Invokector(global::Weapon self, global::AbstractPhysicalObject apo, global::World world, orig_ctor body)
            => HookChain.Compose(ctorHooks, body, (h, o) => (s, a, w) => h(o, s, a, w))(self, apo, world);
        internal static void InvokeUpdate(global::Weapon self, bool eu, orig_Update body)
            => HookChain.Compose(updateHooks, body, (h, o) => (s, e) => h(o, s, e))(self, eu);
    }

    public static class Player
    {
        public delegate bool orig_EatMeatOmnivoreGreenList(global::Player self, global::Creature crit);
        public delegate bool hook_EatMeatOmnivoreGreenList(orig_EatMeatOmnivoreGreenList orig, global::Player self, global::Creature crit);
        private static readonly List<hook_EatMeatOmnivoreGreenList> hooks = new List<hook_EatMeatOmnivoreGreenList>();
        public static event hook_EatMeatOmnivoreGreenList EatMeatOmnivoreGreenList { add => hooks.Add(value); remove => hooks.Remove(value); }
        internal static bool InvokeEatMeatOmnivoreGreenList(global::Player self, global::Creature crit, orig_EatMeatOmnivoreGreenList body)
            => HookChain.Compose(hooks, body, (h, o) => (s, c) => h(o, s, c))(self, crit);
    }

    public static class BubbleGrass
    {
        public delegate void orig_Update(global::BubbleGrass self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::BubbleGrass self, bool eu);
        private static readonly List<hook_Update> hooks = new List<hook_Update>();
        public static event hook_Update Update { add => hooks.Add(value); remove => hooks.Remove(value); }
        internal static void InvokeUpdate(global::BubbleGrass self, bool eu, orig_Update body)
            => HookChain.Compose(hooks, body, (h, o) => (s, e) => h(o, s, e))(self, eu);
    }

    public static class PreyTracker
    {
        public static class TrackedPrey
        {
            public delegate void orig_Update(global::PreyTracker.TrackedPrey self);
            public delegate void hook_Update(orig_Update orig, global::PreyTracker.TrackedPrey self);
            private static readonly List<hook_Update> hooks = new List<hook_Update>();
            public static event hook_Update Update { add => hooks.Add(value); remove => hooks.Remove(value); }
            internal static void InvokeUpdate(global::PreyTracker.TrackedPrey self, orig_Update body)
                => HookChain.Compose(hooks, body, (h, o) => s => h(o, s))(self);
        }
    }

    public static class AbstractCreature
    {
        public delegate bool orig_IsVoided(global::AbstractCreature self);
        public delegate bool hook_IsVoided(orig_IsVoided orig, global::AbstractCreature self);
        public delegate void orig_Update(global::AbstractCreature self, int time);
        public delegate void hook_Update(orig_Update orig, global::AbstractCreature self, int time);
        public delegate void orig_OpportunityToEnterDen(global::AbstractCreature self, global::WorldCoordinate den);
        public delegate void hook_OpportunityToEnterDen(orig_OpportunityToEnterDen orig, global::AbstractCreature self, global::WorldCoordinate den);
        public delegate void orig_IsEnteringDen(global::AbstractCreature self, global::WorldCoordinate den);
        public delegate void hook_IsEnteringDen(orig_IsEnteringDen orig, global::AbstractCreature self, global::WorldCoordinate den);
        public delegate void orig_setCustomFlags(global::AbstractCreature self);
        public delegate void hook_setCustomFlags(orig_setCustomFlags orig, global::AbstractCreature self);
        private static readonly List<hook_IsVoided> isVoided = new List<hook_IsVoided>();
        private static readonly List<hook_Update> update = new List<hook_Update>();
        private static readonly List<hook_OpportunityToEnterDen> opportunity = new List<hook_OpportunityToEnterDen>();
        private static readonly List<hook_IsEnteringDen> entering = new List<hook_IsEnteringDen>();
        private static readonly List<hook_setCustomFlags> flags = new List<hook_setCustomFlags>();
        public static event hook_IsVoided IsVoided { add => isVoided.Add(value); remove => isVoided.Remove(value); }
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
        public static event hook_OpportunityToEnterDen OpportunityToEnterDen { add => opportunity.Add(value); remove => opportunity.Remove(value); }
        public static event hook_IsEnteringDen IsEnteringDen { add => entering.Add(value); remove => entering.Remove(value); }
        public static event hook_setCustomFlags setCustomFlags { add => flags.Add(value); remove => flags.Remove(value); }
        internal static bool InvokeIsVoided(global::AbstractCreature self, orig_IsVoided body)
            => HookChain.Compose(isVoided, body, (h, o) => s => h(o, s))(self);
        internal static void InvokeUpdate(global::AbstractCreature self, int time, orig_Update body)
            => HookChain.Compose(update, body, (h, o) => (s, t) => h(o, s, t))(self, time);
        internal static void InvokeOpportunityToEnterDen(global::AbstractCreature self, global::WorldCoordinate den, orig_OpportunityToEnterDen body)
            => HookChain.Compose(opportunity, body, (h, o) => (s, d) => h(o, s, d))(self, den);
        internal static void InvokeIsEnteringDen(global::AbstractCreature self, global::WorldCoordinate den, orig_IsEnteringDen body)
            => HookChain.Compose(entering, body, (h, o) => (s, d) => h(o, s, d))(self, den);
        internal static void InvokesetCustomFlags(global::AbstractCreature self, orig_setCustomFlags body)
            => HookChain.Compose(flags, body, (h, o) => s => h(o, s))(self);
    }

    public static class KingTusks
    {
        public static class Tusk
        {
            public delegate void orig_ShootUpdate(global::KingTusks.Tusk self, float speed);
            public delegate void hook_ShootUpdate(orig_ShootUpdate orig, global::KingTusks.Tusk self, float speed);
            private static readonly List<hook_ShootUpdate> hooks = new List<hook_ShootUpdate>();
            public static event hook_ShootUpdate ShootUpdate { add => hooks.Add(value); remove => hooks.Remove(value); }
            internal static void InvokeShootUpdate(global::KingTusks.Tusk self, float speed, orig_ShootUpdate body)
                => HookChain.Compose(hooks, body, (h, o) => (s, sp) => h(o, s, sp))(self, speed);
        }
    }
}
