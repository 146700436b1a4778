/*
 * Registers the Sapphiric Weaver with Fisobs: its icon, scores, sandbox unlock and world-file
 * aliases, a creature template derived from the Bubble Weaver, its relationships, and the
 * factories that build the creature, its AI and its state. CreateTemplate fills a CreatureFormula,
 * converts it with IntoTemplate, then sets more fields on the result directly.
 * EstablishRelationships sets every known creature type to Ignores, applies base-game entries,
 * then calls helpers for More Slugcats and other mods, each gated on that content being active.
 * StaticItemRelationships maps object types to relationships through ordered checks, with Ignores
 * as the fallback.
 */
namespace BubbleWeavers.Fisobs;
using BubbleWeavers.Creatures;
using DevInterface;
using global::Fisobs.Core;
using global::Fisobs.Creatures;
using global::Fisobs.Sandbox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SapphiricWeaverCritob : Critob
{
    /// <summary>
    /// These are the same HSL values as the unwinterized body base in SapphiricWeaver.SetColors. A
    /// new value is built on each read, and it feeds the kill icon and the dev tools map colour.
    /// </summary>
    public HSLColor Sapphiricy { get => new HSLColor(0.5277778f, 0.75f, 0.35f); }
    /// <summary>
    /// A single score serves as both the configurable kill score and the expedition score.
    /// </summary>
    public int Points { get => 13; }

    /// <summary>
    /// Ties the configurable kill score to the sandbox unlock registered for this creature.
    /// </summary>
    internal SapphiricWeaverCritob() : base(BWEnums.CreatureType.SapphiricWeaver)
    {
        Icon = new SimpleIcon("Kill_SapphiricWeaver", Sapphiricy.rgb);
        LoadedPerformanceCost = 10f;
        SandboxPerformanceCost = new SandboxPerformanceCost(0.9f, 0.6f);
        ShelterDanger = ShelterDanger.Hostile;
        RegisterUnlock(KillScore.Configurable(Points), BWEnums.SandboxUnlocks.SapphiricWeaver);
    }
    public override int ExpeditionScore() => Points;
    public override Color DevtoolsMapColor(AbstractCreature absWvr) => Sapphiricy.rgb;
    public override string DevtoolsMapName(AbstractCreature absWvr) => "Wvr";
    /// <summary>
    /// Dev tools offer this creature under the All room attractiveness category.
    /// </summary>
    public override IEnumerable<RoomAttractivenessPanel.Category> DevtoolsRoomAttraction() => new[] { RoomAttractivenessPanel.Category.All };
    /// <summary>
    /// Both spellings are accepted as this creature's name in world files.
    /// </summary>
    public override IEnumerable<string> WorldFileAliases() => new[] { "sapphiricweaver", "SapphiricWeaver" };
    public override CreatureTemplate CreateTemplate()
    {
        // Derived from the Bubble Weaver, reusing its prebaked pathing. A lower tile resistance
        // makes a path cheaper, so air, climbing and walls (1.25–1.5) are far preferred to floor,
        // ceiling and corridor (15–25). OutsideRoom is unwalkable, and OffScreenUnallowed is
        // unallowed at cost 1000. The instant death threshold of 3.2 is twice the base resistance
        // of 1.6. SapphiricWeaver.Violence zeroes water damage and divides the resulting heal by
        // the template's base and water resistances.
        var WvrProperties = new CreatureFormula(BWEnums.CreatureType.BubbleWeaver, Type, "Sapphiric Weaver")
        {
            TileResistances = new()
            {
                Air = new(1.25f),
                Climb = new(1.25f),
                Wall = new(1.5f),
                Floor = new(15),
                Ceiling = new(15),
                Corridor = new(25),
                OffScreen = new(10)
            },
            ConnectionResistances = new()
            {
                Standard = new(2),
                Slope = new(3),
                CeilingSlope = new(3),
                OpenDiagonal = new(3),
                SemiDiagonalReach = new(2),
                ReachOverGap = new(3),
                ReachDown = new(2),
                ReachUp = new(2),
                BetweenRooms = new(5),
                ShortCut = new(2),
                NPCTransportation = new(6),
                DropToWater = new(10),
                DropToClimb = new(20),
                DropToFloor = new(50),
                OffScreenMovement = new(2),
                OutsideRoom = new(50, PathCost.Legality.Unwalkable),
                OffScreenUnallowed = new(100 * 10, PathCost.Legality.Unallowed)
            },
            DamageResistances = new()
            {
                Base = 1.6f,
                Water = 200,
                Blunt = 0.5f,
                Electric = 0.5f
            },
            StunResistances = new()
            {
                Base = 4,
                Water = 200,
                Blunt = 0.5f,
                Electric = 0.5f
            },
            InstantDeathDamage = 3.2f,
            Pathing = PreBakedPathing.Ancestral(BWEnums.CreatureType.BubbleWeaver),
            HasAI = true
        }
        .IntoTemplate();

        // These fields are set on the finished template after IntoTemplate. An infinite
        // lungCapacity means the weaver never runs out of breath under water.
        WvrProperties.bodySize = 2f;
        WvrProperties.dangerousToPlayer = 0.8f;
        WvrProperties.quickDeath = false;
        WvrProperties.meatPoints = 5;
        WvrProperties.visualRadius = 720f;
        WvrProperties.movementBasedVision = 0.5f;
        WvrProperties.throughSurfaceVision = 2f;
        WvrProperties.waterVision = 3f;
        WvrProperties.lungCapacity = float.PositiveInfinity;
        WvrProperties.waterPathingResistance = 0.75f;
        WvrProperties.interestInOtherAncestorsCatches = 0.75f;
        WvrProperties.interestInOtherCreaturesCatches = 0.75f;
        WvrProperties.scaryness = 0.45f;
        WvrProperties.deliciousness = 0.6f;
        WvrProperties.breedParameters = new BWBreedParams(Type);
        return WvrProperties;
    }
    public override void EstablishRelationships()
    {
        // Every registered creature type is first set to Ignores as a default. The calls that
        // follow replace that entry for the types they name, so this loop must run first.
        var SapphiricWeaver = new Relationships(Type);

        // The loop covers only the creature types registered when this method runs.
        for (int i = 0; i < ExtEnum<CreatureTemplate.Type>.values.entries.Count; i++)
        {
            SapphiricWeaver.Ignores(new CreatureTemplate.Type(ExtEnum<CreatureTemplate.Type>.values.entries[i]));
        }

        // Forward calls such as Eats and Fears set this weaver's attitude toward the other type.
        // The By forms set the other type's attitude toward the weaver. A type can therefore
        // appear in both, as Slugcat does with Eats 0.6 and EatenBy 0.3.
        SapphiricWeaver.Eats(CreatureTemplate.Type.Centipede, 0.8f); //| Eats:
        SapphiricWeaver.Eats(CreatureTemplate.Type.DropBug, 0.8f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.Slugcat, 0.6f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.Hazer, 0.5f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.Snail, 0.5f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.CicadaA, 0.25f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.Leech, 0.15f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.LanternMouse, 0.15f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.JetFish, 0.15f);
        SapphiricWeaver.Eats(CreatureTemplate.Type.SmallCentipede, 0.15f);

        // Salamander also appears under EatenBy. The two lines set opposite directions, so they do
        // not conflict.
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.Salamander, 1f); //| Antagonizes:
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.SpitterSpider, 1f);
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.Scavenger, 0.8f);
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.SmallNeedleWorm, 0.7f);
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.BigNeedleWorm, 0.6f);
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.Centiwing, 0.6f);
        SapphiricWeaver.Antagonizes(CreatureTemplate.Type.EggBug, 0.2f);

        SapphiricWeaver.PlaysWith(CreatureTemplate.Type.BlueLizard, 0.6f); //| Plays with:
        SapphiricWeaver.PlaysWith(CreatureTemplate.Type.BigSpider, 0.5f);
        SapphiricWeaver.PlaysWith(CreatureTemplate.Type.LizardTemplate, 0.4f);

        SapphiricWeaver.Attacks(CreatureTemplate.Type.Vulture, 1f); //| Will attack:
        SapphiricWeaver.Attacks(CreatureTemplate.Type.Spider, 0.5f);
        SapphiricWeaver.Attacks(CreatureTemplate.Type.TubeWorm, 0.25f);

        SapphiricWeaver.IntimidatedBy(CreatureTemplate.Type.TempleGuard, 1f); //| Intimidated by:
        SapphiricWeaver.IntimidatedBy(CreatureTemplate.Type.Deer, 0.2f);
        SapphiricWeaver.IntimidatedBy(CreatureTemplate.Type.GarbageWorm, 0.1f);

        SapphiricWeaver.Fears(CreatureTemplate.Type.BigEel, 1f); //| Fears:
        SapphiricWeaver.Fears(CreatureTemplate.Type.MirosBird, 1f);
        SapphiricWeaver.Fears(CreatureTemplate.Type.DaddyLongLegs, 1f);
        SapphiricWeaver.Fears(CreatureTemplate.Type.RedLizard, 1f);
        SapphiricWeaver.Fears(CreatureTemplate.Type.RedCentipede, 1f);

        // The weaver treats its own ancestor, the Bubble Weaver, as a rival.
        SapphiricWeaver.Rivals(BWEnums.CreatureType.BubbleWeaver, 0.8f); //| Rival:

        SapphiricWeaver.EatenBy(CreatureTemplate.Type.KingVulture, 0.7f); //| Eaten by:
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.Salamander, 0.7f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.PinkLizard, 0.6f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.MirosBird, 0.6f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.DropBug, 0.6f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.PoleMimic, 0.5f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.TentaclePlant, 0.5f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.SpitterSpider, 0.5f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.Slugcat, 0.3f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.Vulture, 0.25f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.LizardTemplate, 0.25f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.GreenLizard, 0.1f);
        SapphiricWeaver.EatenBy(CreatureTemplate.Type.BlackLizard, 0.1f);

        SapphiricWeaver.AntagonizedBy(CreatureTemplate.Type.JetFish, 0.75f); //| Antagonized by:

        SapphiricWeaver.AttackedBy(CreatureTemplate.Type.BigNeedleWorm, 0.6f); //| Attacked by:
        SapphiricWeaver.AttackedBy(CreatureTemplate.Type.BigSpider, 0.6f);

        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Hazer, 1f); //| Feared by:
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.SmallNeedleWorm, 1f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.LanternMouse, 0.8f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Fly, 0.7f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Snail, 0.6f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Scavenger, 0.6f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.CicadaA, 0.5f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.BlueLizard, 0.5f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.EggBug, 0.4f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Leech, 0.4f);
        SapphiricWeaver.FearedBy(CreatureTemplate.Type.Spider, 0.2f);

        // Only the More Slugcats helper is gated here. The other helpers check their own mod ids.
        if (ModManager.MSC)
            this.MSCRelationships(SapphiricWeaver);
        this.RelationshipsWithCentriCreatures(SapphiricWeaver);
        this.RelationshipsWithM4rbleCreatures(SapphiricWeaver);
        this.OtherModdedRelationships(SapphiricWeaver);
    }
    /// <summary>
    /// Runs only when ModManager.MSC is set, because every type here comes from the More Slugcats
    /// enums.
    /// </summary>
    public void MSCRelationships(Relationships SapphiricWeaver)
    {
        SapphiricWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.ZoopLizard, 1f);
        SapphiricWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SpitLizard, 0.7f);
        SapphiricWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SlugNPC, 0.3f);

        SapphiricWeaver.Antagonizes(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.EelLizard, 1f);
        SapphiricWeaver.Antagonizes(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.FireBug, 1f);

        SapphiricWeaver.IntimidatedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Inspector, 0.5f);
        SapphiricWeaver.IntimidatedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.BigJelly, 0.25f);

        SapphiricWeaver.Fears(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MirosVulture, 1f);
        SapphiricWeaver.Fears(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.TrainLizard, 1f);

        SapphiricWeaver.UncomfortableAround(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.StowawayBug, 0.5f);
        SapphiricWeaver.UncomfortableAround(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Yeek, 0.5f);

        // MotherSpider is set through StaticWorld.EstablishRelationship directly, as an
        // AgressiveRival at 0.8. This covers only the weaver's attitude toward the spider.
        StaticWorld.EstablishRelationship(Type, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MotherSpider, new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.AgressiveRival, 0.8f));

        SapphiricWeaver.EatenBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.JungleLeech, 1f);
        SapphiricWeaver.EatenBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.EelLizard, 0.8f);
        SapphiricWeaver.EatenBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MirosVulture, 0.75f);

        SapphiricWeaver.AntagonizedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.FireBug, 0.75f);

        SapphiricWeaver.FearedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.ZoopLizard, 1f);
        SapphiricWeaver.FearedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Yeek, 0.6f);
    }
    /// <summary>
    /// Each block runs only when the mod with that id is active. Its types are built from string
    /// names because they are not enum members here.
    /// </summary>
    public void RelationshipsWithCentriCreatures(Relationships SapphiricWeaver)
    {
        if (ModManager.ActiveMods.Any(mod => mod.id == "theincandescent")) //|Incandescent (Centipede Expansion)|
        {
            // InfantAquapede gets the same direct AgressiveRival entry at 0.8 as MotherSpider.
            StaticWorld.EstablishRelationship(Type, new CreatureTemplate.Type("InfantAquapede"), new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.AgressiveRival, 0.8f));

            SapphiricWeaver.Antagonizes(new CreatureTemplate.Type("IcyBlueLizard"), 0.8f);
            SapphiricWeaver.IntimidatedBy(new CreatureTemplate.Type("Chillipede"), 1f);
            // FreezerLizard is feared here and also listed under EatenBy below, one entry for each
            // direction.
            SapphiricWeaver.Fears(new CreatureTemplate.Type("FreezerLizard"), 1f);
            SapphiricWeaver.Fears(new CreatureTemplate.Type("Cyanwing"), 1f);
            SapphiricWeaver.EatenBy(new CreatureTemplate.Type("FreezerLizard"), 0.45f);
            SapphiricWeaver.EatenBy(new CreatureTemplate.Type("IcyBlueLizard"), 0.25f);
        }
        if (ModManager.ActiveMods.Any(mod => mod.id == "drainmites"))
        {
            SapphiricWeaver.Eats(new CreatureTemplate.Type("DrainMite"), 0.5f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("DrainMite"), 0.85f);
        }
        if (ModManager.ActiveMods.Any(mod => mod.id == "bry.roly-polies"))
        {
            // RolyPoly and the weaver are hostile toward each other. LilLoly is prey that fears
            // the weaver.
            SapphiricWeaver.AttackedBy(new CreatureTemplate.Type("RolyPoly"), 1f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("LilLoly"), 1f);
            SapphiricWeaver.Antagonizes(new CreatureTemplate.Type("RolyPoly"), 0.5f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("LilLoly"), 0.5f);
        }
    }
    public void RelationshipsWithM4rbleCreatures(Relationships SapphiricWeaver)
    {

        // This modpack id is checked the same way in StaticItemRelationships.
        if (ModManager.ActiveMods.Any(mod => mod.id == "lb-fgf-m4r-ik.modpack"))
        {
            SapphiricWeaver.Eats(new CreatureTemplate.Type("BouncingBall"), 1f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("SurfaceSwimmer"), 1f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("Polliwog"), 0.8f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("NoodleEater"), 0.7f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("HazerMom"), 0.6f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("Hoverfly"), 0.6f);
            SapphiricWeaver.Eats(new CreatureTemplate.Type("MiniLeviathan"), 0.2f);

            SapphiricWeaver.Attacks(new CreatureTemplate.Type("FatFireFly"), 1f);

            SapphiricWeaver.UncomfortableAround(new CreatureTemplate.Type("Scutigera"), 1f);
            SapphiricWeaver.UncomfortableAround(new CreatureTemplate.Type("WaterBlob"), 0.1f);

            SapphiricWeaver.Fears(new CreatureTemplate.Type("ThornBug"), 0.7f);

            SapphiricWeaver.Rivals(new CreatureTemplate.Type("WaterSpitter"), 0.7f);

            SapphiricWeaver.EatenBy(new CreatureTemplate.Type("FatFireFly"), 0.8f);
            SapphiricWeaver.EatenBy(new CreatureTemplate.Type("ThornBug"), 0.7f);

            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("HazerMom"), 1f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("Polliwog"), 1f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("BouncingBall"), 1f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("Hoverfly"), 0.7f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("SurfaceSwimmer"), 0.675f);
            SapphiricWeaver.FearedBy(new CreatureTemplate.Type("WaterBlob"), 0.25f);
        }
    }
    public void OtherModdedRelationships(Relationships SapphiricWeaver)
    {
        if (ModManager.ActiveMods.Any(mod => mod.id == "ratrat.snootshootnootplugin"))
        {
            // The SnootShootNoot entries are symmetric: each side antagonizes the other at 0.45.
            SapphiricWeaver.Antagonizes(new CreatureTemplate.Type("SnootShootNoot"), 0.45f);
            SapphiricWeaver.AntagonizedBy(new CreatureTemplate.Type("SnootShootNoot"), 0.45f);
        }
    }

    /// <summary>
    /// Checks run in order and the first match returns. Any object type that matches nothing gets
    /// Ignores at 1.
    /// </summary>
    public static CreatureTemplate.Relationship StaticItemRelationships(AbstractPhysicalObject.AbstractObjectType absObjType)
    {
        // There's too many conditions to group togther in a switch statement.

        if (absObjType == AbstractPhysicalObject.AbstractObjectType.NeedleEgg)
            return new(CreatureTemplate.Relationship.Type.Eats, 1);

        if (absObjType == AbstractPhysicalObject.AbstractObjectType.JellyFish)
            return new(CreatureTemplate.Relationship.Type.Eats, 0.65f);

        if (absObjType == AbstractPhysicalObject.AbstractObjectType.PuffBall)
            return new(CreatureTemplate.Relationship.Type.Afraid, 0.5f);

        if (absObjType == AbstractPhysicalObject.AbstractObjectType.ScavengerBomb)
            return new(CreatureTemplate.Relationship.Type.Afraid, 0.2f);

        // More Slugcats object types are only compared when More Slugcats is enabled.
        if (ModManager.MSC)
        {
            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.LillyPuck)
                return new(CreatureTemplate.Relationship.Type.Eats, 0.5f);

            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.GlowWeed)
                return new(CreatureTemplate.Relationship.Type.Eats, 0.3f);

            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.DandelionPeach)
                return new(CreatureTemplate.Relationship.Type.Eats, 0.1f);

            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.FireEgg)
                return new(CreatureTemplate.Relationship.Type.StayOutOfWay, 0.35f);

            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.SingularityBomb)
                return new(CreatureTemplate.Relationship.Type.Afraid, 0.5f);
        }

        if (ModManager.ActiveMods.Any(mod => mod.id == "lb-fgf-m4r-ik.modpack"))
        {
            if (absObjType.value == "BlobPiece") // Compared as a string because this object type is not an enum member available here
                return new(CreatureTemplate.Relationship.Type.Eats, 0.1f);

            if (absObjType.value == "ThornyStrawberry")
                return new(CreatureTemplate.Relationship.Type.StayOutOfWay, 0.2f);
        }
        // Default for every object type not matched above.
        return new(CreatureTemplate.Relationship.Type.Ignores, 1);
    }
    /// <summary>
    /// Each factory builds its part from the given AbstractCreature and takes the world from it.
    /// </summary>
    public override Creature CreateRealizedCreature(AbstractCreature absWvr) => new SapphiricWeaver(absWvr, absWvr.world);
    public override ArtificialIntelligence CreateRealizedAI(AbstractCreature absWvr) => new SapphiricWeaverAI(absWvr, absWvr.world);
    /// <summary>
    /// Every Sapphiric Weaver gets a WeaverState.
    /// </summary>
    public override CreatureState CreateState(AbstractCreature absWvr) => new WeaverState(absWvr);
    public override AbstractCreatureAI CreateAbstractAI(AbstractCreature absWvr) => new WeaverAbstractAI(absWvr, absWvr.world);
    /// <summary>
    /// Every grasp by this creature paralyzes the player, regardless of which grasp it is.
    /// </summary>
    public override void GraspParalyzesPlayer(Creature.Grasp grasp, ref bool paralyzing) => paralyzing = true;
    /// <summary>
    /// The Bubble Weaver, this creature's ancestor, is returned as the arena fallback type.
    /// </summary>
    public override CreatureTemplate.Type ArenaFallback() => BWEnums.CreatureType.BubbleWeaver;
}
