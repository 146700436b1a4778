/*
 * Registers the bubble weaver creature with Fisobs. The constructor sets its icon, performance
 * costs, shelter danger and sandbox unlock. CreateTemplate builds its pathing costs, resistances
 * and behaviour fields, and the factory overrides at the end construct its body, AI, state and
 * abstract AI. EstablishRelationships first sets how it and base-game creatures regard each other,
 * then MSC types when ModManager.MSC is set, then types from other mods, each only when a mod with
 * a matching id is active. StaticItemRelationships maps object types to an attitude by first
 * match, with the same MSC and mod-id gating. Points and BubbleWeaverColor are each shared by
 * several overrides.
 */
using BubbleWeavers.Creatures;
using DevInterface;
using Fisobs.Creatures;
using Fisobs.Core;
using Fisobs.Sandbox;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace BubbleWeavers.Fisobs;

/// <summary>
/// Instances come only from the internal constructor, which passes
/// BWEnums.CreatureType.BubbleWeaver to Critob; every use of Type below resolves to that value.
/// </summary>
public class BubbleWeaverCritob : Critob
{
    /// <summary>
    /// Hue 30/360 (about 0.083), saturation 0.7 and lightness 0.4. The getter builds a new HSLColor
    /// on each access, and its rgb form tints both the kill icon and the dev-tools map marker.
    /// </summary>
    public HSLColor BubbleWeaverColor => new(30f / 360f, 0.7f, 0.4f);
    /// <summary>
    /// One score value shared by the sandbox kill-score unlock and ExpeditionScore, so changing it
    /// here changes both.
    /// </summary>
    public int Points => 8;

    internal BubbleWeaverCritob() : base(BWEnums.CreatureType.BubbleWeaver)
    {
        Icon = new SimpleIcon("Kill_BubbleWeaver", BubbleWeaverColor.rgb);
        LoadedPerformanceCost = 10f;
        SandboxPerformanceCost = new SandboxPerformanceCost(0.9f, 0.6f);
        ShelterDanger = ShelterDanger.Hostile;

        // KillScore.Configurable(8) gives a sandbox kill score of 8 that stays adjustable, tied to
        // the BubbleWeaver sandbox unlock.
        RegisterUnlock(KillScore.Configurable(Points), BWEnums.SandboxUnlocks.BubbleWeaver);
    }
    public override int ExpeditionScore() => Points;
    /// <summary>
    /// The abstract creature argument is ignored here and in DevtoolsMapName, so every bubble
    /// weaver gets the same marker colour and the same three-letter label.
    /// </summary>
    public override Color DevtoolsMapColor(AbstractCreature absWvr) => BubbleWeaverColor.rgb;
    public override string DevtoolsMapName(AbstractCreature absWvr) => "Wvr";
    /// <summary>
    /// Room-attraction categories offered for this creature in the dev-tools panel: outside, water
    /// and swimming.
    /// </summary>
    public override IEnumerable<RoomAttractivenessPanel.Category> DevtoolsRoomAttraction() => [RoomAttractivenessPanel.Category.LikesOutside, RoomAttractivenessPanel.Category.LikesWater, RoomAttractivenessPanel.Category.Swimming];
    /// <summary>
    /// Both spellings are listed so either can name the creature in world files.
    /// </summary>
    public override IEnumerable<string> WorldFileAliases() => ["bubbleweaver", "BubbleWeaver"];

    public override CreatureTemplate CreateTemplate()
    {
        // Null ancestor with this Critob's Type. Each PathCost pairs a cost with a legality, and
        // lower costs are preferred. Air and Climb at 1.25 therefore beat Floor and Ceiling at 15
        // by twelve times and Corridor at 25 by twenty times. OutsideRoom is Unwanted, and
        // OffScreenUnallowed carries SolidTile legality rather than Allowed.
        var template = new CreatureFormula(null, Type, "Bubble Weaver")
        {
            TileResistances = new()
            {
                Air = new(1.25f, PathCost.Legality.Allowed),
                Climb = new(1.25f, PathCost.Legality.Allowed),
                Wall = new(1.5f, PathCost.Legality.Allowed),
                Floor = new(15f, PathCost.Legality.Allowed),
                Ceiling = new(15f, PathCost.Legality.Allowed),
                Corridor = new(25f, PathCost.Legality.Allowed),
                OffScreen = new(10f, PathCost.Legality.Allowed)
            },
            ConnectionResistances = new()
            {
                Standard = new(2f, PathCost.Legality.Allowed),
                Slope = new(3f, PathCost.Legality.Allowed),
                CeilingSlope = new(3f, PathCost.Legality.Allowed),
                OpenDiagonal = new(3f, PathCost.Legality.Allowed),
                SemiDiagonalReach = new(2f, PathCost.Legality.Allowed),
                ReachOverGap = new(3f, PathCost.Legality.Allowed),
                ReachDown = new(2f, PathCost.Legality.Allowed),
                ReachUp = new(2f, PathCost.Legality.Allowed),
                BetweenRooms = new(5f, PathCost.Legality.Allowed),
                ShortCut = new(2f, PathCost.Legality.Allowed),
                NPCTransportation = new(6f, PathCost.Legality.Allowed),
                DropToClimb = new(15f, PathCost.Legality.Allowed),
                DropToWater = new(20f, PathCost.Legality.Allowed),
                DropToFloor = new(50f, PathCost.Legality.Allowed),
                OffScreenMovement = new(2f, PathCost.Legality.Allowed),
                OutsideRoom = new(50f, PathCost.Legality.Unwanted),
                OffScreenUnallowed = new(1000f, PathCost.Legality.SolidTile)
            },
            DamageResistances = new()
            {
                Base = 0.8f,
                Bite = 2f,
                Water = 20f
            },
            StunResistances = new()
            {
                Base = 2f,
                Bite = 2f,
                Water = 20f
            },

            InstantDeathDamage = 1.6f,
            Pathing = PreBakedPathing.Ancestral(CreatureTemplate.Type.DaddyLongLegs),

            HasAI = true,
            DefaultRelationship = new(CreatureTemplate.Relationship.Type.Ignores, 0f)
        }.IntoTemplate();

        // IntoTemplate must run first, because these fields are not covered by CreatureFormula and
        // are assigned on the template it returns.
        template.bodySize = 2f;
        template.shortcutSegments = 2;
        template.dangerousToPlayer = 0.7f;
        template.quickDeath = true;
        template.meatPoints = 3;
        template.grasps = 1;
        template.visualRadius = 600f;
        template.movementBasedVision = 0.1f;
        template.throughSurfaceVision = 1.5f;
        template.waterVision = 2f;
        // The large lung capacity goes together with the Amphibious water relationship, canSwim
        // and waterVision 2 set around it.
        template.lungCapacity = 24000f;
        template.waterRelationship = CreatureTemplate.WaterRelationship.Amphibious;
        template.canSwim = true;
        template.waterPathingResistance = 1f;
        // These fields govern movement while abstracted. A 0.2 in-room roam chance against 0.025
        // between rooms makes leaving a room an eight-times smaller chance than wandering inside
        // it.
        template.offScreenSpeed = 0.4f;
        template.abstractedLaziness = 40;
        template.roamInRoomChance = 0.2f;
        template.roamBetweenRoomsChance = 0.025f;
        template.interestInOtherAncestorsCatches = 1f;
        template.interestInOtherCreaturesCatches = 1f;
        template.usesCreatureHoles = true;
        template.usesNPCTransportation = true;
        // A zero-cost Allowed aversion, paired with usesNPCTransportation, means NPC transport
        // carries no aversion cost.
        template.NPCTravelAversion = new PathCost(0f, PathCost.Legality.Allowed);
        template.stowFoodInDen = true;
        template.BlizzardAdapted = true;
        template.BlizzardWanderer = true;
        template.wormgrassTilesIgnored = true;
        template.scaryness = 0.3f;
        template.deliciousness = 0.4f;
        // socialMemory and communityID place it in the BWEnums.Communities.BubbleWeavers community
        // with an influence of 0.05.
        template.socialMemory = true;
        template.communityInfluence = 0.05f;
        template.communityID = BWEnums.Communities.BubbleWeavers;
        // Text labels for the jump, pickup and throw actions.
        template.jumpAction = "Lunge";
        template.pickupAction = "Grab / Bite";
        template.throwAction = "Release / Spit bubbles";

        // Breeding parameters are built for this same Type.
        template.breedParameters = new BWBreedParams(Type);

        return template;
    }
    public override void EstablishRelationships()
    {
        // Fisobs helper bound to this creature's Type. Eats, Fears, Antagonizes and similar calls
        // set this creature's attitude toward the argument, while EatenBy, FearedBy, AttackedBy
        // and AntagonizedBy set the argument's attitude toward this creature. The float is the
        // intensity.
        Relationships BubbleWeaver = new Relationships(Type);

        // The lizard template gets a general uncomfortable relationship; RedLizard, the lizards it
        // plays with and the lizards that eat it get their own entries below.
        BubbleWeaver.UncomfortableAround(CreatureTemplate.Type.LizardTemplate, 0.6f);
        //Eats:
        BubbleWeaver.Eats(CreatureTemplate.Type.RedCentipede, 1f);
        // Prey entries run from most to least intense, 1 down to 0.1.
        BubbleWeaver.Eats(CreatureTemplate.Type.Hazer, 0.9f);
        BubbleWeaver.Eats(CreatureTemplate.Type.Leech, 0.8f);
        BubbleWeaver.Eats(CreatureTemplate.Type.DropBug, 0.8f);
        BubbleWeaver.Eats(CreatureTemplate.Type.Slugcat, 0.7f);
        BubbleWeaver.Eats(CreatureTemplate.Type.Centipede, 0.6f);
        BubbleWeaver.Eats(CreatureTemplate.Type.VultureGrub, 0.5f);
        BubbleWeaver.Eats(CreatureTemplate.Type.TubeWorm, 0.4f);
        BubbleWeaver.Eats(CreatureTemplate.Type.Snail, 0.3f);
        BubbleWeaver.Eats(CreatureTemplate.Type.LanternMouse, 0.2f);
        BubbleWeaver.Eats(CreatureTemplate.Type.JetFish, 0.2f);
        BubbleWeaver.Eats(CreatureTemplate.Type.SmallCentipede, 0.1f);
        //Antagonizes:
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.SpitterSpider, 0.8f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.SmallNeedleWorm, 0.7f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.BigNeedleWorm, 0.6f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.Centiwing, 0.6f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.CicadaA, 0.6f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.Fly, 0.4f);
        BubbleWeaver.Antagonizes(CreatureTemplate.Type.Spider, 0.3f);
        //PlaysWith:
        BubbleWeaver.PlaysWith(CreatureTemplate.Type.BigSpider, 0.7f);
        BubbleWeaver.PlaysWith(CreatureTemplate.Type.EggBug, 0.5f);
        BubbleWeaver.PlaysWith(CreatureTemplate.Type.BlueLizard, 0.25f);
        BubbleWeaver.PlaysWith(CreatureTemplate.Type.PinkLizard, 0.1f);
        //IntimidatedBy:
        BubbleWeaver.IntimidatedBy(CreatureTemplate.Type.TempleGuard, 1f);
        BubbleWeaver.IntimidatedBy(CreatureTemplate.Type.Deer, 0.2f);
        BubbleWeaver.IntimidatedBy(CreatureTemplate.Type.GarbageWorm, 0.1f);
        //Fears:
        BubbleWeaver.Fears(CreatureTemplate.Type.BigEel, 1f);
        BubbleWeaver.Fears(CreatureTemplate.Type.MirosBird, 1f);
        BubbleWeaver.Fears(CreatureTemplate.Type.DaddyLongLegs, 1f);
        BubbleWeaver.Fears(CreatureTemplate.Type.RedLizard, 1f);
        BubbleWeaver.UncomfortableAround(CreatureTemplate.Type.Vulture, 1f);
        BubbleWeaver.UncomfortableAround(CreatureTemplate.Type.Scavenger, 1f);
        //Rivals:
        BubbleWeaver.Rivals(BWEnums.CreatureType.BubbleWeaver, 0.8f);

        //Salamander:
        StaticWorld.EstablishRelationship(Type, CreatureTemplate.Type.Salamander, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.4f));
        BubbleWeaver.EatenBy(CreatureTemplate.Type.Salamander, 0.7f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.Slugcat, 0.6f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.BigSpider, 0.6f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.DropBug, 0.6f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.PoleMimic, 0.5f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.TentaclePlant, 0.5f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.PinkLizard, 0.4f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.BlueLizard, 0.4f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.Vulture, 0.4f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.Leech, 0.35f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.MirosBird, 0.3f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.LizardTemplate, 0.25f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.Spider, 0.2f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.GreenLizard, 0.1f);
        BubbleWeaver.EatenBy(CreatureTemplate.Type.BlackLizard, 0.1f);
        // The listed creatures become afraid of the bubble weaver. Hazer, also eaten at 0.9 above,
        // has the strongest fear at 1.
        BubbleWeaver.FearedBy(CreatureTemplate.Type.Hazer, 1f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.SmallNeedleWorm, 0.6f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.Fly, 0.6f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.LanternMouse, 0.6f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.Snail, 0.4f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.Scavenger, 0.3f);
        BubbleWeaver.FearedBy(CreatureTemplate.Type.EggBug, 0.2f);
        BubbleWeaver.AntagonizedBy(CreatureTemplate.Type.JetFish, 0.75f);
        BubbleWeaver.AntagonizedBy(CreatureTemplate.Type.CicadaA, 0.5f);


        //if MSC is active
        if (ModManager.MSC)
        {
            // Reached only when ModManager.MSC is set, since the method reads MoreSlugcatsEnums
            // creature types.
            MSCRelationships(BubbleWeaver);
        }
        // These three run unconditionally; each checks for its own mod ids and sets nothing when
        // none is active.
        RelationshipsWithCentriCreatures(BubbleWeaver);
        RelationshipsWithM4rbleCreatures(BubbleWeaver);
        OtherModdedRelationships(BubbleWeaver);
    }
    /// <summary>
    /// Adds MSC creature entries to the same Relationships object, with the same subject and target
    /// directions as the base set.
    /// </summary>
    public void MSCRelationships(Relationships BubbleWeaver)
    {
        //Eats:
        BubbleWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.ZoopLizard, 1f);
        BubbleWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.AquaCenti, 0.7f);
        BubbleWeaver.Eats(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SlugNPC, 0.3f);
        //Intimidated:
        BubbleWeaver.IntimidatedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Inspector, 0.8f);
        BubbleWeaver.IntimidatedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.BigJelly, 0.7f);
        //Fear:
        BubbleWeaver.Fears(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MirosVulture, 1f);
        BubbleWeaver.Fears(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.TrainLizard, 1f);
        BubbleWeaver.UncomfortableAround(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.FireBug, 1f);
        BubbleWeaver.UncomfortableAround(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.SpitLizard, 0.4f);
        //Antagonizes:
        StaticWorld.EstablishRelationship(Type, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.StowawayBug, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.9f));
        StaticWorld.EstablishRelationship(Type, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.EelLizard, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.65f));
        StaticWorld.EstablishRelationship(Type, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MotherSpider, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.6f));
        StaticWorld.EstablishRelationship(Type, MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Yeek, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.4f));
        BubbleWeaver.EatenBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.MirosVulture, 0.6f);
        BubbleWeaver.EatenBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.EelLizard, 0.5f);
        BubbleWeaver.AntagonizedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.FireBug, 0.25f);
        BubbleWeaver.FearedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.ZoopLizard, 0.4f);
        BubbleWeaver.FearedBy(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Yeek, 0.2f);
    }
    public void RelationshipsWithCentriCreatures(Relationships BubbleWeaver)
    {
        // Any scans ModManager.ActiveMods for an exact, case-sensitive id match; the block is
        // skipped when no such mod is active.
        if (ModManager.ActiveMods.Any(mod => mod.id == "theincandescent"))
        {
            // Types are built by name with register set to false, so this code does not add these
            // names to the enum and depends on them already existing.
            StaticWorld.EstablishRelationship(Type, new CreatureTemplate.Type("InfantAquapede", false), new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.8f));
            BubbleWeaver.IntimidatedBy(new CreatureTemplate.Type("IcyBlueLizard", false), 1f);
            BubbleWeaver.IntimidatedBy(new CreatureTemplate.Type("FreezerLizard", false), 1f);
            BubbleWeaver.IntimidatedBy(new CreatureTemplate.Type("Chillipede", false), 1f);
            BubbleWeaver.Fears(new CreatureTemplate.Type("Cyanwing", false), 1f);
            BubbleWeaver.EatenBy(new CreatureTemplate.Type("IcyBlueLizard", false), 0.35f);
            BubbleWeaver.EatenBy(new CreatureTemplate.Type("FreezerLizard", false), 0.15f);
        }
        if (ModManager.ActiveMods.Any(mod => mod.id == "drainmites"))
        {
            BubbleWeaver.Eats(new CreatureTemplate.Type("DrainMite", false), 0.9f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("DrainMite", false), 1f);
        }
        // RolyPoly gets both directions: it attacks the bubble weaver at 0.8, and the bubble
        // weaver is uncomfortable around it at 1.
        if (ModManager.ActiveMods.Any(mod => mod.id == "bry.roly-polies"))
        {
            BubbleWeaver.AttackedBy(new CreatureTemplate.Type("RolyPoly", false), 0.8f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("LilLoly", false), 0.6f);
            BubbleWeaver.UncomfortableAround(new CreatureTemplate.Type("RolyPoly", false), 1f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("LilLoly", false), 0.6f);
        }
    }
    public void RelationshipsWithM4rbleCreatures(Relationships BubbleWeaver)
    {
        // Everything in this method depends on a single mod id; with that mod absent, none of
        // these types gain a relationship.
        if (ModManager.ActiveMods.Any(mod => mod.id == "lb-fgf-m4r-ik.modpack"))
        {
            //Eats:
            BubbleWeaver.Eats(new CreatureTemplate.Type("HazerMom", false), 1f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("SurfaceSwimmer", false), 1f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("Polliwog", false), 0.8f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("Hoverfly", false), 0.6f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("BouncingBall", false), 0.6f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("WaterBlob", false), 0.6f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("NoodleEater", false), 0.4f);
            BubbleWeaver.Eats(new CreatureTemplate.Type("MiniLeviathan", false), 0.4f);
            //Attacks:
            BubbleWeaver.Attacks(new CreatureTemplate.Type("FatFireFly", false), 1f);
            //PlaysWith:
            BubbleWeaver.PlaysWith(new CreatureTemplate.Type("ThornBug", false), 0.6f);
            //UncomfortableWith:
            BubbleWeaver.UncomfortableAround(new CreatureTemplate.Type("Scutigera", false), 0.8f);
            //Fear:
            BubbleWeaver.Fears(new CreatureTemplate.Type("Sporantula", false), 1f);
            //Antagonizes:
            StaticWorld.EstablishRelationship(Type, new CreatureTemplate.Type("WaterSpitter", false), new(CreatureTemplate.Relationship.Type.AgressiveRival, 1f));
            //Being Eaten By:
            BubbleWeaver.EatenBy(new CreatureTemplate.Type("FatFireFly", false), 0.8f);
            //Feared By:
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("HazerMom", false), 1f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("Polliwog", false), 1f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("BouncingBall", false), 1f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("WaterBlob", false), 1f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("SurfaceSwimmer", false), 0.675f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("Hoverfly", false), 0.6f);
            BubbleWeaver.FearedBy(new CreatureTemplate.Type("ThornBug", false), 0.6f);
            //Antagonized By:
            StaticWorld.EstablishRelationship(new CreatureTemplate.Type("WaterSpitter", false), Type, new(CreatureTemplate.Relationship.Type.AgressiveRival, 0.5f));
        }
    }
    public void OtherModdedRelationships(Relationships BubbleWeaver)
    {
        // Same id-gated pattern as the methods above, currently with a single entry.
        if (ModManager.ActiveMods.Any(mod => mod.id == "ratrat.snootshootnootplugin"))
        {
            BubbleWeaver.Antagonizes(new CreatureTemplate.Type("SnootShootNoot", false), 0.3f);
        }
    }

    /// <summary>
    /// Maps an object type to this creature's attitude toward it. Checks run in order and the first
    /// match returns, so NeedleEgg yields Eats at 1 and PuffBall yields Afraid at 0.5. Any type not
    /// matched by an active branch falls through to Ignores.
    /// </summary>
    public static CreatureTemplate.Relationship StaticItemRelationships(AbstractPhysicalObject.AbstractObjectType absObjType)
    {
        if (absObjType == AbstractPhysicalObject.AbstractObjectType.NeedleEgg)
        {
            return new(CreatureTemplate.Relationship.Type.Eats, 1f);
        }
        else if (absObjType == AbstractPhysicalObject.AbstractObjectType.JellyFish)
        {
            return new(CreatureTemplate.Relationship.Type.Eats, 0.4f);
        }
        else if (absObjType == AbstractPhysicalObject.AbstractObjectType.SlimeMold)
        {
            return new(CreatureTemplate.Relationship.Type.Eats, 0.2f);
        }
        else if (absObjType == AbstractPhysicalObject.AbstractObjectType.EggBugEgg)
        {
            return new(CreatureTemplate.Relationship.Type.Eats, 0.1f);
        }
        else if (absObjType == AbstractPhysicalObject.AbstractObjectType.PuffBall)
        {
            return new(CreatureTemplate.Relationship.Type.Afraid, 0.5f);
        }
        else if (absObjType == AbstractPhysicalObject.AbstractObjectType.ScavengerBomb)
        {
            return new(CreatureTemplate.Relationship.Type.Afraid, 0.25f);
        }

        //MSC Items

        if (ModManager.MSC)
        {
            if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.LillyPuck)
            {
                return new(CreatureTemplate.Relationship.Type.Eats, 0.7f);
            }
            else if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.GooieDuck)
            {
                return new(CreatureTemplate.Relationship.Type.Eats, 0.6f);
            }
            else if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.Seed)
            {
                return new(CreatureTemplate.Relationship.Type.Eats, 0.05f);
            }
            else if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.FireEgg)
            {
                return new(CreatureTemplate.Relationship.Type.Afraid, 0.5f);
            }
            else if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.SingularityBomb)
            {
                return new(CreatureTemplate.Relationship.Type.Afraid, 0.75f);
            }
            else if (absObjType == MoreSlugcats.MoreSlugcatsEnums.AbstractObjectType.DandelionPeach)
            {
                return new(CreatureTemplate.Relationship.Type.StayOutOfWay, 0.4f);
            }
        }

        //Modded Items

        if (ModManager.ActiveMods.Any(mod => mod.id == "lb-fgf-m4r-ik.modpack"))
        {
            if (absObjType.value == "BlobPiece")
            {
                return new(CreatureTemplate.Relationship.Type.Eats, 0.6f);
            }
            else if (absObjType.value == "BouncingMelon")
            {
                return new(CreatureTemplate.Relationship.Type.Eats, 0.2f);
            }
            else if (absObjType.value == "ThornyStrawberry")
            {
                return new(CreatureTemplate.Relationship.Type.StayOutOfWay, 0.2f);
            }
        }
        // Default for every unmatched object type: Ignores at intensity 1.
        return new(CreatureTemplate.Relationship.Type.Ignores, 1f);
    }
    /// <summary>
    /// Factory overrides: each builds this creature's body, AI, state or abstract AI from the given
    /// abstract creature, passing its world where the constructor takes one.
    /// </summary>
    public override Creature CreateRealizedCreature(AbstractCreature absWvr) => new Weaver(absWvr, absWvr.world);
    public override ArtificialIntelligence CreateRealizedAI(AbstractCreature absWvr) => new WeaverAI(absWvr, absWvr.world);
    public override CreatureState CreateState(AbstractCreature absWvr) => new WeaverState(absWvr);
    public override AbstractCreatureAI CreateAbstractAI(AbstractCreature absWvr) => new WeaverAbstractAI(absWvr, absWvr.world);
    /// <summary>
    /// Every grasp paralyzes the player; the grasp argument is not inspected.
    /// </summary>
    public override void GraspParalyzesPlayer(Creature.Grasp grasp, ref bool paralyzing) => paralyzing = true;
    /// <summary>
    /// BigSpider is returned as the arena fallback type.
    /// </summary>
    public override CreatureTemplate.Type ArenaFallback() => CreatureTemplate.Type.BigSpider;
}
