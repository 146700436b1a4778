// Replacement for the Fisobs library's creature formula (Fisobs.Creatures.CreatureFormula): the
// properties a critob gives its template (ancestor, tile and connection resistances, damage and stun
// resistances, instant-death damage, pre-baked pathing, AI flag, default relationship), turned into a
// game CreatureTemplate by IntoTemplate.
namespace Fisobs.Creatures
{
    /// <summary>Path cost of each tile accessibility; a null member is not set.</summary>
    public struct TileResist
    {
        public PathCost Air, Climb, Wall, Floor, Ceiling, Corridor, OffScreen;
    }

    /// <summary>Path cost of each movement connection; a null member is not set.</summary>
    public struct ConnectionResist
    {
        public PathCost Standard, ReachOverGap, ReachUp, ReachDown, SemiDiagonalReach, DropToFloor, DropToClimb, DropToWater,
            OpenDiagonal, Slope, CeilingSlope, ShortCut, NPCTransportation, OutsideRoom, BetweenRooms, OffScreenMovement, OffScreenUnallowed;
    }

    /// <summary>Resistance to each kind of attack; 0 is not set. Base divides all damage (or stun), the others that type's.</summary>
    public struct AttackResist
    {
        public float Base, Blunt, Stab, Bite, Water, Explosion, Electric;
    }

    /// <summary>Whose pre-baked room pathing a creature uses.</summary>
    public struct PreBakedPathing
    {
        internal CreatureTemplate.Type type;
        /// <summary>Use the pathing that the template of this type uses.</summary>
        public static PreBakedPathing Ancestral(CreatureTemplate.Type type) => new PreBakedPathing { type = type };
    }

    public sealed class CreatureFormula
    {
        public readonly CreatureTemplate Ancestor;
        public readonly CreatureTemplate.Type Type;
        public readonly string Name;
        public TileResist TileResistances;
        public ConnectionResist ConnectionResistances;
        public AttackResist DamageResistances, StunResistances;
        /// <summary>Damage that kills at once; unset keeps the ancestor's limit (none without an ancestor).</summary>
        public float? InstantDeathDamage;
        /// <summary>Unset keeps the ancestor's pathing, or the creature's own without an ancestor.</summary>
        public PreBakedPathing? Pathing;
        public bool HasAI;
        /// <summary>When set, the relationship toward every type; unset keeps the ancestor's relationships.</summary>
        public CreatureTemplate.Relationship? DefaultRelationship;

        /// <param name="ancestor">The type this creature descends from (its template is built first if it is a critob's), or null.</param>
        public CreatureFormula(CreatureTemplate.Type ancestor, CreatureTemplate.Type type, string name)
        {
            Ancestor = ancestor == null ? null : Critob.TemplateOf(ancestor);
            Type = type;
            Name = name;
        }

        public CreatureTemplate IntoTemplate()
        {
            var a = Ancestor;
            var t = new CreatureTemplate(Type, a, Name) { AI = HasAI };

            var tr = TileResistances;
            t.pathingPreferencesTiles = Costs(a?.pathingPreferencesTiles, PathCost.Legality.IllegalTile, AItile.Accessibility.values,
                (AItile.Accessibility.Air, tr.Air), (AItile.Accessibility.Climb, tr.Climb), (AItile.Accessibility.Wall, tr.Wall),
                (AItile.Accessibility.Floor, tr.Floor), (AItile.Accessibility.Ceiling, tr.Ceiling), (AItile.Accessibility.Corridor, tr.Corridor),
                (AItile.Accessibility.OffScreen, tr.OffScreen));
            var cr = ConnectionResistances;
            t.pathingPreferencesConnections = Costs(a?.pathingPreferencesConnections, PathCost.Legality.IllegalConnection, MovementConnection.MovementType.values,
                (MovementConnection.MovementType.Standard, cr.Standard), (MovementConnection.MovementType.ReachOverGap, cr.ReachOverGap),
                (MovementConnection.MovementType.ReachUp, cr.ReachUp), (MovementConnection.MovementType.ReachDown, cr.ReachDown),
                (MovementConnection.MovementType.SemiDiagonalReach, cr.SemiDiagonalReach), (MovementConnection.MovementType.DropToFloor, cr.DropToFloor),
                (MovementConnection.MovementType.DropToClimb, cr.DropToClimb), (MovementConnection.MovementType.DropToWater, cr.DropToWater),
                (MovementConnection.MovementType.OpenDiagonal, cr.OpenDiagonal), (MovementConnection.MovementType.Slope, cr.Slope),
                (MovementConnection.MovementType.CeilingSlope, cr.CeilingSlope), (MovementConnection.MovementType.ShortCut, cr.ShortCut),
                (MovementConnection.MovementType.NPCTransportation, cr.NPCTransportation), (MovementConnection.MovementType.OutsideRoom, cr.OutsideRoom),
                (MovementConnection.MovementType.BetweenRooms, cr.BetweenRooms), (MovementConnection.MovementType.OffScreenMovement, cr.OffScreenMovement),
                (MovementConnection.MovementType.OffScreenUnallowed, cr.OffScreenUnallowed));

            t.damageRestistances = Resists(a?.damageRestistances, DamageResistances);
            t.stunResistances = Resists(a?.stunResistances, StunResistances);
            t.baseDamageResistance = DamageResistances.Base > 0f ? DamageResistances.Base : a?.baseDamageResistance ?? 1f;
            t.baseStunResistance = StunResistances.Base > 0f ? StunResistances.Base : a?.baseStunResistance ?? 1f;
            t.instantDeathDamageLimit = InstantDeathDamage ?? a?.instantDeathDamageLimit ?? float.MaxValue;

            if (Pathing is PreBakedPathing p)
                t.preBakedPathingAncestor = StaticWorld.GetCreatureTemplate(p.type)?.preBakedPathingAncestor ?? p.type;
            else
                t.preBakedPathingAncestor = a?.preBakedPathingAncestor ?? Type;

            if (DefaultRelationship is CreatureTemplate.Relationship r)
                for (int i = 0; i < t.relationships.Length; i++) t.relationships[i] = r;
            return t;
        }

        /// <summary>The ancestor's costs (or unset ones, illegal) for every registered value, with the given costs set over them.</summary>
        static PathCost[] Costs(PathCost[] from, PathCost.Legality unset, ExtEnumType values, params (ExtEnumBase key, PathCost cost)[] set)
        {
            var costs = new PathCost[values.Count];
            for (int i = 0; i < costs.Length; i++)
                costs[i] = from != null && i < from.Length ? new PathCost(from[i].resistance, from[i].legality) : new PathCost(0f, unset);
            foreach (var (key, cost) in set)
                if (cost != null && key.Index > -1) costs[key.Index] = cost;
            return costs;
        }

        /// <summary>The ancestor's resistances (or 0) for every damage type, with the ones set in resist over them.</summary>
        static float[] Resists(float[] from, AttackResist resist)
        {
            var set = new (Creature.DamageType type, float value)[] { (Creature.DamageType.Blunt, resist.Blunt), (Creature.DamageType.Stab, resist.Stab),
                (Creature.DamageType.Bite, resist.Bite), (Creature.DamageType.Water, resist.Water), (Creature.DamageType.Explosion, resist.Explosion),
                (Creature.DamageType.Electric, resist.Electric) };
            var r = new float[Creature.DamageType.values.Count];
            if (from != null) System.Array.Copy(from, r, System.Math.Min(from.Length, r.Length));
            foreach (var (type, value) in set)
                if (value > 0f && type.Index > -1) r[type.Index] = value;
            return r;
        }
    }
}
