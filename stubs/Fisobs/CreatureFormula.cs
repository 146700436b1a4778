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
            t.pathingPreferencesTiles = Costs<AItile.Accessibility>(a?.pathingPreferencesTiles, PathCost.Legality.IllegalTile,
                (AItile.Accessibility.Air, tr.Air), (AItile.Accessibility.Climb, tr.Climb), (AItile.Accessibility.Wall, tr.Wall),
                (AItile.Accessibility.Floor, tr.Floor), (AItile.Accessibility.Ceiling, tr.Ceiling), (AItile.Accessibility.Corridor, tr.Corridor),
                (AItile.Accessibility.OffScreen, tr.OffScreen));
            var cr = ConnectionResistances;
            t.pathingPreferencesConnections = Costs<MovementConnection.MovementType>(a?.pathingPreferencesConnections, PathCost.Legality.IllegalConnection,
                (MovementConnection.MovementType.Standard, cr.Standard), (MovementConnection.MovementType.ReachOverGap, cr.ReachOverGap),
                (MovementConnection.MovementType.ReachUp, cr.ReachUp), (MovementConnection.MovementType.ReachDown, cr.ReachDown),
                (MovementConnection.MovementType.SemiDiagonalReach, cr.SemiDiagonalReach), (MovementConnection.MovementType.DropToFloor, cr.DropToFloor),
                (MovementConnection.MovementType.DropToClimb, cr.DropToClimb), (MovementConnection.MovementType.DropToWater, cr.DropToWater),
                (MovementConnection.MovementType.OpenDiagonal, cr.OpenDiagonal), (MovementConnection.MovementType.Slope, cr.Slope),
                (MovementConnection.MovementType.CeilingSlope, cr.CeilingSlope), (MovementConnection.MovementType.ShortCut, cr.ShortCut),
                (MovementConnection.MovementType.NPCTransportation, cr.NPCTransportation), (MovementConnection.MovementType.OutsideRoom, cr.OutsideRoom),
                (MovementConnection.MovementType.BetweenRooms, cr.BetweenRooms), (MovementConnection.MovementType.OffScreenMovement, cr.OffScreenMovement),
                (MovementConnection.MovementType.OffScreenUnallowed, cr.OffScreenUnallowed));

            t.damageRestistances = Resists(a?.damageRestistances, DamageResistances, StunResistances);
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

        /// <summary>The ancestor's costs (or unset ones, illegal) for every value of the enum, with the given costs set over them.</summary>
        static PathCost[] Costs<T>(PathCost[] from, PathCost.Legality unset, params (T key, PathCost cost)[] set) where T : System.Enum
        {
            var costs = new PathCost[System.Enum.GetValues(typeof(T)).Length];
            for (int i = 0; i < costs.Length; i++)
                costs[i] = from != null && i < from.Length ? new PathCost(from[i].resistance, from[i].legality) : new PathCost(0f, unset);
            foreach (var (key, cost) in set)
                if (cost != null) costs[System.Convert.ToInt32(key)] = cost;
            return costs;
        }

        /// <summary>
        /// The ancestor's resistances (or 0, none) for every damage type, [type index, 0] against damage and
        /// [type index, 1] against stun, with the ones set in damage and stun over them.
        /// </summary>
        static float[,] Resists(float[,] from, AttackResist damage, AttackResist stun)
        {
            var types = new[] { Creature.DamageType.Blunt, Creature.DamageType.Stab, Creature.DamageType.Bite, Creature.DamageType.Water, Creature.DamageType.Explosion, Creature.DamageType.Electric };
            var d = new[] { damage.Blunt, damage.Stab, damage.Bite, damage.Water, damage.Explosion, damage.Electric };
            var s = new[] { stun.Blunt, stun.Stab, stun.Bite, stun.Water, stun.Explosion, stun.Electric };
            var r = new float[Creature.DamageType.values.Count, 2];
            for (int i = 0; from != null && i < from.GetLength(0) && i < r.GetLength(0); i++) { r[i, 0] = from[i, 0]; r[i, 1] = from[i, 1]; }
            for (int k = 0; k < types.Length; k++)
            {
                int i = types[k].Index;
                if (i < 0) continue;
                if (d[k] > 0f) r[i, 0] = d[k];
                if (s[k] > 0f) r[i, 1] = s[k];
            }
            return r;
        }
    }
}
