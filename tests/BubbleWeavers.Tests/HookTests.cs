/*
 * Checks the plug-in's hooks on game methods by building a scene with Host and then stepping or
 * calling the game code each hook wraps: spear hits on bubbles and shields, eating meat, bubble
 * grass feeding, world-file flags, updates in an unrealized room, stashing in a den, king vulture
 * tusks and the prey tracker. Small builders set up the state each hook reads, and most tests
 * reseed UnityEngine.Random so the rolls repeat. Many asserts trace an exact per-tick rate over a
 * known number of ticks, so changing a rate inside a hook changes the expected values here
 * directly.
 */
using System.Linq;
using BubbleWeavers.Creatures;
using BubbleWeavers.Objects;
using RWCustom;
using UnityEngine;
using Xunit;
using static BubbleWeavers.BWEnums;

namespace BubbleWeavers.Tests
{
    /// <summary>The plug-in's hooks on game methods, each driven where the stand-in game calls the hooked method.</summary>
    public class HookTests
    {
        /// <summary>
        /// The shield is full and fully inflated, so a hit in the first tick already finds it up.
        /// </summary>
        static Weaver Shielded(Room room, int x, int y)
        {
            var w = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, x, y);
            w.BWState.bubbleSize = 1f;
            w.shield_Inflate = 1f;
            return w;
        }

        /// <summary>
        /// The bubble is spawned through the creature path with its inflate forced to 1.
        /// </summary>
        static ImpactBubble Bubble(Room room, int x, int y)
        {
            var b = Host.Spawn<ImpactBubble>(room, CreatureType.ImpactBubble, x, y);
            b.inflate = 1f;
            return b;
        }

        /// <summary>A spear from the thrower flies right at the target's first chunk from 30 px away.</summary>
        static Spear Throw(Room room, Creature thrower, BodyChunk at) => Throw(NewSpear(room), thrower, at);
        static Spear Throw(Spear spear, Creature thrower, BodyChunk at)
        {
            // Thrown from 30 px left of the chunk, heading right along +x, with 1 as the last
            // argument.
            spear.Thrown(thrower, at.pos - new Vector2(30f, 0f), new IntVector2(1, 0), 1f);
            return spear;
        }
        /// <summary>
        /// Spawned as an abstract spear at tile (1, 12) and cast from its realized object.
        /// </summary>
        static Spear NewSpear(Room room) => (Spear)Host.SpawnItem(room, AbstractPhysicalObject.AbstractObjectType.Spear, 1, 12).realizedObject;

        static Player Slugcat(Room room, SlugcatStats.Name name = null)
        {
            var p = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 2, 15);
            // Passing null keeps the slugcat's default class.
            if (name != null) p.SlugCatClass = name;
            return p;
        }

        [Fact]
        public void ASpearStuckInABubbleItHitIsFreedButNotOnItsNextThrow()
        {
            Random.InitState(1);
            var room = Host.NewRoom(false);
            var player = Slugcat(room);
            Spear spear = null;
            var weaver = Shielded(room, 25, 12);
            // The same kind of throw hits a free bubble and then the shielded weaver; spear keeps
            // the second spear for the rethrow below.
            foreach (Creature target in new Creature[] { Bubble(room, 12, 12), weaver })
            {
                spear = Throw(room, player, target.firstChunk);
                Host.Run(room, 1);
                Assert.Equal(Weapon.Mode.Free, spear.mode);
                Assert.Empty(spear.abstractPhysicalObject.stuckObjects);
                Assert.Empty(target.abstractCreature.stuckObjects);
                // It leaves with the momentum it hit the bubble with.
                Assert.Equal(40f * 0.07f * 2f, spear.firstChunk.vel.x, 1);
            }

            // Thrown again at the weaver whose shield it popped, it stays in it: the weaver is no bubble hit on this throw.
            Assert.False(weaver.shield_Active);
            // The same spear is thrown again, and after two ticks it must be stuck in the weaver,
            // with exactly one stuck object.
            Throw(spear, player, weaver.firstChunk);
            Host.Run(room, 2);
            Assert.Equal(Weapon.Mode.StuckInCreature, spear.mode);
            Assert.Single(weaver.abstractCreature.stuckObjects);
        }

        [Fact]
        public void AnOmnivoreMayEatADeadWeaverButNotOtherMeat()
        {
            var room = Host.NewRoom(false);
            var player = Slugcat(room);
            var weaver = Host.Spawn<Weaver>(room, CreatureType.SapphiricWeaver, 10, 12);
            var lizard = Host.Spawn<Creature>(room, CreatureTemplate.Type.PinkLizard, 20, 12);
            weaver.Die();
            lizard.Die();
            // Both are dead, so only the kind of meat differs between the two checks.
            Assert.True(player.CanEatMeat(weaver));
            Assert.False(player.CanEatMeat(lizard));
        }

        /// <summary>A player holds bubble grass under water; two stunned weavers lie there, one near it, one far.</summary>
        static (Weaver, Weaver, Player, PhysicalObject) GrassScene()
        {
            var room = Host.NewRoom();
            var near = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 10, 6);
            var far = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 35, 6);
            var player = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 13, 4);
            // Bubble grass placed at the player's tile (13, 4) and then grabbed into the player's
            // first grasp.
            var grass = Host.SpawnItem(room, new BubbleGrass.AbstractBubbleGrass(room.world, null, new WorldCoordinate(room.abstractRoom.index, 13, 4, -1), room.game.GetNewID(), 1f, -1, -1, null)).realizedObject;
            player.Grab(grass, 0, 0, Creature.Grasp.Shareability.CanNotShare, 0.5f, false, false);
            // Both weavers are stunned for 1000 ticks so they stay where they were spawned; the
            // far one at x 35 is the baseline that must gain nothing.
            near.Stun(1000);
            far.Stun(1000);
            return (near, far, player, grass);
        }

        [Fact]
        public void BubbleGrassGrowsANearbyWeaversShieldAndItsLikeForTheGrabber()
        {
            Random.InitState(2);
            var (near, far, player, grass) = GrassScene();
            Host.Run(near.room, 40);
            Assert.Same(player, grass.grabbedBy[0].grabber);
            Assert.Equal(1f, near.Submersion);
            // The near shield grows 0.0025 a tick more than the far one: over 40 ticks that is
            // 0.1, checked to 4 places.
            Assert.Equal(far.BWState.bubbleSize + 40 * 0.0025f, near.BWState.bubbleSize, 4);
            var rel = near.BWState.socialMemory.GetRelationship(player.abstractCreature.ID);
            // tempLike rises 0.00025 a tick to 0.01, and tempFear falls 0.0005 a tick to −0.02.
            Assert.Equal(40 * 0.00025f, rel.tempLike, 5);
            Assert.Equal(-40 * 0.0005f, rel.tempFear, 5);
            // The relationship is kept with the holder, not with the grass item, and the far
            // weaver gets none at all.
            Assert.Null(near.BWState.socialMemory.GetRelationship(grass.abstractPhysicalObject.ID));
            Assert.Null(far.BWState.socialMemory.GetRelationship(player.abstractCreature.ID));

            // It fills the shield up to full, no further.
            near.BWState.bubbleSize = 0.99f;
            Host.Run(near.room, 10);
            Assert.Equal(1f, near.BWState.bubbleSize);
        }

        [Fact]
        public void BubbleGrassFeedsNoWeaverWhileItsHolderSwimsAtTheSurfaceWithAir()
        {
            Random.InitState(2);
            var (near, far, player, grass) = GrassScene();
            // The surface level comes from FloatWaterLevel(0), and x from the near weaver, so the
            // grass hangs straight above it.
            float surface = near.room.FloatWaterLevel(0f), x = near.Bubble.pos.x;
            void SwimAtTheSurface()
            {
                // The player keeps its head out of the water, the grass held a little below, above the near weaver.
                player.mainBodyChunk.HardSetPosition(new Vector2(x, surface - 3f));
                player.bodyChunks[1].HardSetPosition(new Vector2(x, surface - 15f));
                grass.firstChunk.HardSetPosition(new Vector2(x, surface - 20f));
                Host.Run(near.room, 1);
                Assert.Equal(Player.AnimationIndex.SurfaceSwim, player.animation);
                Assert.True(grass.firstChunk.submersion > 0.9f);
            }
            for (int i = 0; i < 20; i++) SwimAtTheSurface();
            // Twenty ticks at the surface leave the near shield equal to the far one, with no
            // relationship formed.
            Assert.Equal(far.BWState.bubbleSize, near.BWState.bubbleSize);
            Assert.Null(near.BWState.socialMemory.GetRelationship(player.abstractCreature.ID));

            // Short of breath, it does feed them.
            player.lungs = 0.2f;
            // With lungs at 0.2, one tick at the surface is enough to grow the near shield.
            SwimAtTheSurface();
            Assert.True(near.BWState.bubbleSize > far.BWState.bubbleSize);
        }

        [Fact]
        public void ASpearmasterGainsNoFoodFromABubbleOrAShieldedWeaver()
        {
            Random.InitState(3);
            var room = Host.NewRoom(false);
            // The Spearmaster class is taken from the MoreSlugcats enums.
            var spearmaster = Slugcat(room, MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Spear);
            var weaver = Shielded(room, 25, 12);
            foreach (Creature target in new Creature[] { Bubble(room, 12, 12), weaver })
            {
                Throw(room, spearmaster, target.firstChunk);
                Host.Run(room, 1);
            }
            // The spear popped the shield before the food check: the weaver counts as shielded as its shield was up last frame.
            Assert.False(weaver.shield_Active);
            Assert.Equal(0, spearmaster.FoodInStomach);

            // A weaver spawned with no shield set up, at (30, 15).
            var bare = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 30, 15);
            Throw(room, spearmaster, bare.firstChunk);
            Host.Run(room, 1);
            // Only this unshielded hit gives food, exactly one point.
            Assert.Equal(1, spearmaster.FoodInStomach);
        }

        /// <summary>A creature spawned from a world file's creature line, flags and all.</summary>
        static AbstractCreature Abstract(Room room, string line)
            => AbstractCreature.FromWorldFileLine(room.world, line, new WorldCoordinate(room.abstractRoom.index, 5, 12, -1), room.game.GetNewID());

        [Fact]
        public void VoidedAndWinterizedWeaversGetTheirBreedChanges()
        {
            var room = Host.NewRoom(false);
            var voided = Abstract(room, "sapphiricweaver{Voidsea}");
            var vs = (WeaverState)voided.state;
            // Fresh breed parameters for the same type serve as the baseline for the flag changes.
            var plain = new Fisobs.BWBreedParams(CreatureType.SapphiricWeaver);
            Assert.True(voided.IsVoided());
            Assert.True(vs.Voided);
            Assert.False(vs.Winterized);
            // Voided: Health_MinHPNeededForRegen becomes −1 and the regen time is doubled.
            Assert.Equal(-1f, vs.Params.Health_MinHPNeededForRegen);
            Assert.Equal(plain.Health_RegenTime * 2f, vs.Params.Health_RegenTime);

            var winter = Abstract(room, "bubbleweaver{Winter}");
            var ws = (WeaverState)winter.state;
            plain = new Fisobs.BWBreedParams(CreatureType.BubbleWeaver);
            Assert.False(ws.Voided);
            Assert.True(winter.HypothermiaImmune);
            // Winter: meatLeft is one above the template's meatPoints, bite reach gains 10 and
            // regen time is multiplied by 1.25.
            Assert.Equal(winter.creatureTemplate.meatPoints + 1, ws.meatLeft);
            Assert.Equal(plain.Bite_ExtraReach + 10f, ws.Params.Bite_ExtraReach);
            Assert.Equal(plain.Health_RegenTime * 1.25f, ws.Params.Health_RegenTime);

            // Another voided creature is left as the game has it, and a weaver without flags keeps its breed.
            Assert.False(Abstract(room, "PinkLizard{Voidsea}").IsVoided());
            var none = (WeaverState)Abstract(room, "bubbleweaver").state;
            // plain now holds the BubbleWeaver baseline, so an unflagged weaver must match it
            // exactly.
            Assert.Equal(plain.Health_RegenTime, none.Params.Health_RegenTime);
            Assert.Equal(none.creature.creatureTemplate.meatPoints, none.meatLeft);
        }

        /// <summary>A weaver in a room nobody has realized, with half its health and strong feelings for one creature.</summary>
        internal static (Room, WeaverState, SocialMemory.Relationship) AbstractWeaver(float tempLike)
        {
            var room = Host.NewRoom(false);
            // A 5 × 3 room with walls around three floor tiles, added to the world but never
            // realized; the creature is placed at (2, 1) in it.
            AbstractRoom away = room.world.AddRoom("AWAY", new[] { "#####", "#...#", "#####" });
            var ac = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(CreatureType.BubbleWeaver), null, new WorldCoordinate(away.index, 2, 1, -1), room.game.GetNewID());
            away.AddEntity(ac);
            var state = (WeaverState)ac.state;
            state.health = 0.5f;
            state.bubbleSize = 0.5f;
            // Feelings toward an ID that no creature in the scene has.
            var rel = state.socialMemory.GetOrInitiateRelationship(new EntityID(-1, 7));
            rel.tempLike = tempLike;
            rel.tempFear = 0.5f;
            return (room, state, rel);
        }

        [Fact]
        public void AnAbstractWeaverRegainsHealthAndItsTemporaryDislikeAndFearFade()
        {
            var (room, state, rel) = AbstractWeaver(-0.5f);
            // realizedCreature stays null through 100 ticks, so only the abstract update path has
            // run.
            Host.Run(room, 100);
            Assert.Null(state.creature.realizedCreature);
            // Health rises by 1 / Health_RegenTime a tick: from 0.5 over 100 ticks.
            Assert.Equal(0.5f + 100f / state.Params.Health_RegenTime, state.health, 4);
            // A step a tick, from either side.
            Assert.Equal(-0.5f + 100f * 0.01f / 2400f, rel.tempLike, 5);
            // tempLike moves 0.01 / 2400 a tick toward zero, reaching about −0.49958 from −0.5;
            // tempFear is multiplied by 0.95 a tick, so 0.5 × 0.95^100 ≈ 0.003.
            Assert.Equal(0.5f * Mathf.Pow(0.95f, 100), rel.tempFear, 4);
        }

        /// <summary>A weaver in its den entrance holding an item it tracks, given by the player as a gift.</summary>
        static (Weaver, AbstractPhysicalObject, Player) WeaverAtItsDen()
        {
            var room = Host.NewRoom();
            var player = Slugcat(room);
            // The weaver is spawned at tile (0, 1), where one tick is enough for it to enter its
            // den.
            var weaver = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 0, 1);
            var item = Host.SpawnItem(room, AbstractPhysicalObject.AbstractObjectType.DataPearl, 1, 1);
            weaver.Grab(item.realizedObject, 0, 0, Creature.Grasp.Shareability.CanNotShare, 1f, true, false);
            // Seeing the item gives the tracker the single representation that the den entry must
            // flag for deletion.
            weaver.AI.itemTracker.SeeItem(item);
            weaver.AI.FocusGift = item;
            // A pending gift of the item from the player, with its flag set to true.
            weaver.BWState.OfferedGifts.Add(new WeaverState.GiftMemory(item.ID, player.abstractCreature.ID, true));
            return (weaver, item, player);
        }

        [Fact]
        public void ItemsCarriedToTheDenAreStashedAndForgottenAndGiftsJudged()
        {
            Random.InitState(4);
            var (weaver, item, player) = WeaverAtItsDen();
            var ai = weaver.AI;
            var rep = ai.itemTracker.items.Single();
            var rel = weaver.BWState.socialMemory.GetOrInitiateRelationship(player.abstractCreature.ID);
            // tempLike and tempFear are set before entry so the gift judgement has values to fold
            // in.
            rel.tempLike = 0.3f;
            rel.tempFear = -0.2f;
            Host.Run(weaver.room, 1);

            AbstractCreature ac = weaver.abstractCreature;
            Assert.True(ac.InDen);
            Assert.Contains(item, ac.Room.entitiesInDens);
            Assert.Null(item.realizedObject);
            // remainInDenCounter must fall between 190 and 200 after entry.
            Assert.InRange(ac.remainInDenCounter, 190, 200);
            Assert.Equal(WeaverAI.Behavior.Idle, ai.behavior);
            // Entry clears the item from tracking: the representation is flagged, FocusGift is
            // nulled and OfferedGifts is emptied.
            Assert.True(rep.deleteMeNextFrame);
            Assert.Null(ai.FocusGift);
            Assert.Empty(weaver.BWState.OfferedGifts);
            // After judging, know is 0.2, like takes the 0.3 from tempLike, tempLike resets to 0,
            // and fear becomes −0.04 with tempFear set to match it.
            Assert.Equal(0.2f, rel.know, 5);
            Assert.Equal(0.3f, rel.like, 5);
            Assert.Equal(0f, rel.tempLike);
            Assert.Equal(-0.04f, rel.fear, 5);
            Assert.Equal(rel.fear, rel.tempFear, 5);
        }

        [Fact]
        public void OnlyWeaversThatStowFoodStashItemsInTheirDen()
        {
            Random.InitState(4);
            var template = StaticWorld.GetCreatureTemplate(CreatureType.BubbleWeaver);
            // This flag is on the shared static template, so finally restores it for the other
            // tests.
            template.stowFoodInDen = false;
            try
            {
                var (weaver, item, _) = WeaverAtItsDen();
                Host.Run(weaver.room, 1);
                // With the flag off, nothing changes: the weaver stays out of its den, the item
                // stays realized and the gift stays pending.
                Assert.False(weaver.abstractCreature.InDen);
                Assert.NotNull(item.realizedObject);
                Assert.Single(weaver.BWState.OfferedGifts);
            }
            finally { template.stowFoodInDen = true; }
        }

        [Fact]
        public void ATuskPopsAShieldOrABubbleItsTipReaches()
        {
            Random.InitState(5);
            var room = Host.NewRoom(false);
            // The vulture is at x 2, the weaver at x 20 and the bubble at (30, 5), so the tusk is
            // placed by hand for each target.
            var vulture = Host.Spawn<Vulture>(room, CreatureTemplate.Type.KingVulture, 2, 12);
            var weaver = Shielded(room, 20, 12);
            var bubble = Bubble(room, 30, 5);
            Host.Run(room, 1);
            foreach (BodyChunk chunk in new[] { weaver.Bubble, bubble.Bubble })
            {
                // The tusk's base is 35 px short of the target: only its tip, 20 px ahead, reaches it this tick.
                var tusk = new KingTusks.Tusk(vulture) { shootDir = new Vector2(1f, 0f) };
                // The base goes rad + 35 px left of the chunk's centre, which is 35 px short of
                // its edge.
                tusk.chunkPoints[0, 0] = chunk.pos - new Vector2(chunk.rad + 35f, 0f);
                tusk.ShootUpdate(20f);
            }
            // Weaver: shield emptied to 0, shield_JustPopped set to 60, health untouched. Bubble:
            // shrunk to MinRadius, with growCooldown set to 400.
            Assert.Equal(0f, weaver.BWState.bubbleSize);
            Assert.Equal(60, weaver.shield_JustPopped);
            Assert.Equal(1f, weaver.BWState.health);
            Assert.Equal(bubble.MinRadius, bubble.Bubble.rad);
            Assert.Equal(400, bubble.growCooldown);
        }

        [Fact]
        public void ATuskThatMissesMakesAWeaverBesideItsPathDodgeButNotOneBesideTheVulture()
        {
            Random.InitState(7);
            var room = Host.NewRoom(false);
            // On row 1, beside stands at x 12, near the tusk's path, and close stands at x 4, next
            // to the vulture at x 5.
            var vulture = Host.Spawn<Vulture>(room, CreatureTemplate.Type.KingVulture, 5, 1);
            var beside = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 12, 1);
            var close = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 4, 1);
            // Twenty ticks let all three creatures settle and see each other before the shot.
            Host.Run(room, 20);
            // The king vulture shoots a tusk; it flies as the vulture updates.
            var tusk = vulture.kingTusks.tusks[0];
            tusk.Shoot(new Vector2(1f, 0f));
            // The base starts at the head's x, 15 px above the beside weaver's head, so the tusk
            // passes over it without hitting.
            tusk.chunkPoints[0, 0] = new Vector2(vulture.Head().pos.x, beside.Head.pos.y + 15f);
            // A single vulture update moves the shot tusk.
            vulture.Update(true);
            // The dodger learns to fear the shooter.
            Assert.Equal(0.375f, beside.BWState.socialMemory.GetRelationship(vulture.abstractCreature.ID).tempFear, 3);
            // The close weaver may have no relationship at all; a missing one counts as zero fear.
            Assert.Equal(0f, close.BWState.socialMemory.GetRelationship(vulture.abstractCreature.ID)?.tempFear ?? 0f);
        }

        [Fact]
        public void ThePreyTrackerHookHoldsItsCounterBackForAWeaverAtThePlaceItLostItsPrey()
        {
            Random.InitState(6);
            var room = Host.NewRoom(false);
            var weaver = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 10, 1);
            var player = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 13, 1);
            // After 5 ticks the weaver must be hunting with exactly one tracked prey.
            Host.Run(room, 5);
            var prey = weaver.AI.preyTracker.prey.Single();
            Assert.Equal(WeaverAI.Behavior.Hunt, weaver.AI.behavior);
            // Blinded, it loses sight of the prey, which steps off the tile it was last seen on.
            weaver.blind = 1000;
            // Every chunk of the player is moved 20 px right, off the tile where it was last seen.
            foreach (var c in player.bodyChunks) c.HardSetPosition(c.pos + new Vector2(20f, 0f));
            Host.Run(room, 1);
            // Read after one tick, once sight is lost, as the baseline.
            int counter = prey.atPositionButCantSeeCounter;
            // Over these 10 ticks the counter should gain 10 and lose 60, a net change of −50.
            Host.Run(room, 10);
            Assert.False(prey.critRep.VisualContact);
            // The game counts one up each tick; the hook takes six off.
            Assert.Equal(counter - 50, prey.atPositionButCantSeeCounter);
        }
    }
}
