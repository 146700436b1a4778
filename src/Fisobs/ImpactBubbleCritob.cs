/*
 * Registers the impact bubble as a Fisobs creature. It defines an icon and performance costs, and
 * a template with its resistances and near-inert movement, vision and roaming settings. It sets
 * relationships so the bubble ignores, and is ignored by, every creature type registered when
 * relationships are established. It also provides factories that create the realized ImpactBubble,
 * no AI, and an ImpactBubbleState.
 */
using Fisobs.Core;
using UnityEngine;
using static BubbleWeavers.BWEnums;
using Fisobs.Creatures;
using Fisobs.Sandbox;
using BubbleWeavers.Objects;

namespace BubbleWeavers.Fisobs
{ 
    public class ImpactBubbleCritob : Critob
    {
        /// <summary>
        /// Builds a new HSLColor on every access. Its hue is 360/648, about 0.556.
        /// </summary>
        public HSLColor ImpactBubbleColor => new HSLColor(360f / 648f, 0.1f, 0.8f);

        public int Points => 8;

        internal ImpactBubbleCritob() : base(CreatureType.ImpactBubble)
        {
            Icon = new SimpleIcon("Kill_BigSpider", ImpactBubbleColor.rgb);
            LoadedPerformanceCost = 4f;
            SandboxPerformanceCost = new SandboxPerformanceCost(linear: 0.2f,0.1f);
        }

        public override Color DevtoolsMapColor(AbstractCreature bubble) => ImpactBubbleColor.rgb;

        public override CreatureTemplate CreateTemplate()
        {
            // Damage and stun use identical resistance values. Water is the highest at 1.3333334,
            // and Electric and Stab are the lowest at 0.5.
            CreatureFormula crit = new CreatureFormula(null, Type, "Impact Bubble") 
            { 
                TileResistances = new TileResist(),
                ConnectionResistances = new ConnectionResist(),
                DamageResistances = new AttackResist { Base = 1f, Bite = 0.6666667f, Explosion = 0.6666667f, Electric = 0.5f, Stab = 0.5f, Water = 1.3333334f },
                StunResistances = new AttackResist { Base = 1f, Bite = 0.6666667f, Explosion = 0.6666667f, Electric = 0.5f, Stab = 0.5f, Water = 1.3333334f }
            };

            // Converts the formula first, then overwrites individual template fields on the
            // result.
            CreatureTemplate temp = crit.IntoTemplate();

            temp.bodySize = 1;
            temp.shortcutSegments = 0;
            temp.dangerousToPlayer = 0.05f;
            temp.communityInfluence = 0f;
            temp.communityID = CreatureCommunities.CommunityID.None;
            temp.quickDeath = true;
            temp.meatPoints = 0;
            temp.grasps = 3;
            temp.visualRadius = 0;
            temp.movementBasedVision = 0f;
            temp.throughSurfaceVision = 0f;
            temp.waterVision = 0f;
            temp.lungCapacity = 0f;
            temp.waterRelationship = CreatureTemplate.WaterRelationship.AirOnly;
            temp.offScreenSpeed = 0f;
            temp.abstractedLaziness = 0;
            temp.roamInRoomChance = 0f;
            temp.roamBetweenRoomsChance = 0f;
            temp.interestInOtherAncestorsCatches = 0f;
            temp.interestInOtherCreaturesCatches = 0f;
            temp.virtualCreature = true;
            temp.countsAsAKill = 0;
            temp.wormGrassImmune = true;
            temp.forbidStandardShortcutEntry = true;
            temp.usesCreatureHoles = false;
            temp.usesNPCTransportation = false;
            temp.usesRegionTransportation = false;

            return temp;
        }

        public override void EstablishRelationships()
        {
            Relationships r = new Relationships(Type);

            // Reads the creature registry at call time, so the loop covers this bubble's own type
            // as well.
            for (int i = 0; i < CreatureTemplate.Type.values.entries.Count; i++)
            {
                r.Ignores(new CreatureTemplate.Type(CreatureTemplate.Type.values.entries[i]));
                r.IgnoredBy(new CreatureTemplate.Type(CreatureTemplate.Type.values.entries[i]));
            }
        }

        public override Creature CreateRealizedCreature(AbstractCreature bubble)
        {
            // Passes zero vectors, null and 0 for the remaining ImpactBubble constructor
            // arguments.
            return new ImpactBubble(bubble, default(Vector2), default(Vector2), null, 0);
        }

        /// <summary>
        /// Returns null, so no AI object is created for this creature.
        /// </summary>
        public override ArtificialIntelligence CreateRealizedAI(AbstractCreature bubble) => null;

        public override CreatureState CreateState(AbstractCreature bubble) => new ImpactBubbleState(bubble);
    }
}
