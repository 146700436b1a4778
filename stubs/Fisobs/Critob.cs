// Replacement for the Fisobs library's critob (Fisobs.Creatures.Critob): a mod's creature type with
// the template, relationships, unlocks and world-file names it registers, and the factories the game's
// AbstractCreature asks for state, abstract AI, realized creature and AI. Also the registry of critobs.
using System.Collections.Generic;
using System.Linq;
using DevInterface;
using Fisobs.Core;
using Fisobs.Sandbox;
using UnityEngine;

namespace Fisobs.Creatures
{
    public enum ShelterDanger { Safe, Hostile }

    public abstract class Critob : IContent
    {
        static readonly List<Critob> registered = new List<Critob>();
        static readonly HashSet<Critob> built = new HashSet<Critob>();
        readonly List<SandboxUnlock> unlocks = new List<SandboxUnlock>();

        protected Critob(CreatureTemplate.Type type) { Type = type; }

        public CreatureTemplate.Type Type { get; }
        public Icon Icon { get; set; }
        public float LoadedPerformanceCost { get; set; }
        public SandboxPerformanceCost SandboxPerformanceCost { get; set; }
        public ShelterDanger ShelterDanger { get; set; }

        protected void RegisterUnlock(KillScore killScore, MultiplayerUnlocks.SandboxUnlockID type) => unlocks.Add(new SandboxUnlock(type, killScore));

        public virtual int ExpeditionScore() => unlocks.Count > 0 ? unlocks[0].KillScore.Value : 0;
        public virtual Color DevtoolsMapColor(AbstractCreature acrit) => Icon != null ? Icon.SpriteColor(0) : Color.white;
        public virtual string DevtoolsMapName(AbstractCreature acrit) => Type.value;
        public virtual IEnumerable<RoomAttractivenessPanel.Category> DevtoolsRoomAttraction() => Enumerable.Empty<RoomAttractivenessPanel.Category>();
        public virtual IEnumerable<string> WorldFileAliases() => Enumerable.Empty<string>();
        public virtual void GraspParalyzesPlayer(Creature.Grasp grasp, ref bool paralyzing) { }
        /// <summary>The type that stands in for this one where it cannot be loaded; null for none.</summary>
        public virtual CreatureTemplate.Type ArenaFallback() => null;

        public abstract CreatureTemplate CreateTemplate();
        public abstract void EstablishRelationships();
        public abstract Creature CreateRealizedCreature(AbstractCreature acrit);
        public abstract ArtificialIntelligence CreateRealizedAI(AbstractCreature acrit);
        public abstract CreatureState CreateState(AbstractCreature acrit);
        public virtual AbstractCreatureAI CreateAbstractAI(AbstractCreature acrit) => new AbstractCreatureAI(acrit.world, acrit);

        /// <summary>The registered critob of this type, or null.</summary>
        public static Critob ForType(CreatureTemplate.Type type) => registered.Find(c => c.Type == type);

        /// <summary>The type whose critob lists this world-file name among its aliases, or null.</summary>
        public static CreatureTemplate.Type TypeForWorldFileName(string name) => registered.Find(c => c.WorldFileAliases().Contains(name))?.Type;

        /// <summary>
        /// Keeps the critobs not yet registered (by type), adds their unlocks to the unlock list, gives
        /// StaticWorld a slot for every registered type, builds each new template (an ancestor that is
        /// a registered critob is built first, see TemplateOf) and then runs EstablishRelationships of
        /// every registered critob, in registration order, so relationships named by an earlier critob
        /// toward a later one's template are written once that template exists.
        /// </summary>
        internal static void Register(IEnumerable<Critob> critobs)
        {
            var added = new List<Critob>();
            foreach (var c in critobs)
            {
                if (ForType(c.Type) != null) continue;
                registered.Add(c);
                added.Add(c);
                foreach (var u in c.unlocks)
                    if (!MultiplayerUnlocks.CreatureUnlockList.Contains(u.Type)) MultiplayerUnlocks.CreatureUnlockList.Add(u.Type);
            }
            if (added.Count == 0) return;
            StaticWorld.InitStaticWorld();
            foreach (var c in added) Build(c);
            foreach (var c in registered) c.EstablishRelationships();
        }

        /// <summary>The template of a type, building it first when a registered critob's template is not built yet.</summary>
        internal static CreatureTemplate TemplateOf(CreatureTemplate.Type type)
        {
            var c = ForType(type);
            if (c != null) Build(c);
            return StaticWorld.GetCreatureTemplate(type);
        }

        static void Build(Critob c)
        {
            if (!built.Add(c)) return;
            var template = c.CreateTemplate();
            int i = c.Type.Index;
            if (i > -1 && i < StaticWorld.creatureTemplates.Length) StaticWorld.creatureTemplates[i] = template;
        }
    }
}
