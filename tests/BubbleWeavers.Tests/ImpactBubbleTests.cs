/*
 * Tests the Impact Bubble by placing bubbles in a fresh room, stepping the room a set number of
 * frames, then checking positions, radii, grasps, played sounds and the room's update list. Every
 * test seeds Unity's random generator with 1 before making its room, so each run repeats frame for
 * frame. The Bubble helper fills in the bubble's state before handing the abstract creature to the
 * room. The room therefore realizes the bubble with those values already in place. Only the
 * lifetime is set afterwards, on the realized object.
 */
using System.Linq;
using BubbleWeavers.Objects;
using UnityEngine;
using Xunit;
using static BubbleWeavers.BWEnums;

namespace BubbleWeavers.Tests
{
    public class ImpactBubbleTests
    {
        /// <summary>An Impact Bubble with its state set, made by its critob as the room takes it in.</summary>
        static ImpactBubble Bubble(Room room, int x, int y, float rad, int lifetime = 0, bool floats = true, bool damaging = false, bool sapphiric = false)
        {
            var ac = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(CreatureType.ImpactBubble), null, new WorldCoordinate(room.abstractRoom.index, x, y, -1), room.game.GetNewID());
            var state = (ImpactBubbleState)ac.state;
            // MaxRadius and radius both start at rad, so every bubble begins full size. A test
            // that wants growth room shrinks Bubble.rad afterwards, as ABubbleGrowsUnderWaterOnly
            // does with 3 against 16.
            state.MaxRadius = state.radius = rad;
            state.floats = floats;
            state.damaging = damaging;
            state.sapphiric = sapphiric;
            // The state must be complete before this call, because realizedCreature is read on the
            // next line and already carries these values.
            room.abstractRoom.AddEntity(ac);
            var bubble = (ImpactBubble)ac.realizedCreature;
            // Lifetime lives on the realized bubble, not on the state. The pop test passes 3 and
            // runs 5 frames, so that bubble has popped before the asserts.
            bubble.lifeTime = lifetime;
            return bubble;
        }

        [Fact]
        public void AFloatingBubbleRisesInAirWhereAPlainOneSinks()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            // Both bubbles start on tile row 14, so the floater's starting y is a valid baseline
            // for the plain one too.
            var floating = Bubble(room, 10, 14, 16f);
            var plain = Bubble(room, 30, 14, 16f, floats: false);
            float start = floating.Bubble.pos.y;
            Host.Run(room, 20);
            // Rising more than 20 units in 20 frames means the floater climbs at over one unit a
            // frame, not just drifting.
            Assert.True(floating.Bubble.pos.y > start + 20f);
            Assert.True(plain.Bubble.pos.y < start);
        }

        [Fact]
        public void ABubbleGrowsUnderWaterOnly()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            // Row 5 is underwater in this room, as the Submersion of 1 confirms. Row 15 is in air.
            var wet = Bubble(room, 10, 5, 16f);
            var dry = Bubble(room, 30, 15, 16f, floats: false);
            wet.Bubble.rad = dry.Bubble.rad = 3f;
            Host.Run(room, 40);
            Assert.Equal(1f, wet.Submersion);
            Assert.True(wet.Bubble.rad > 3f);
            // Exact equality: in air the radius must not change at all.
            Assert.Equal(3f, dry.Bubble.rad);
        }

        [Fact]
        public void ABubbleTrapsAndCarriesASmallObjectIgnoresABigOneAndADamagingOnePopsOnContact()
        {
            // Each pass builds a fresh seeded room, so the damaging and harmless cases don't share
            // bubbles, sounds or update lists.
            foreach (bool damaging in new[] { false, true })
            {
                UnityEngine.Random.InitState(1);
                var room = Host.NewRoom();
                var bubble = Bubble(room, 20, 5, 16f, damaging: damaging);
                // The bubble, the rock and the slugcat all start on tile (20, 5), so they touch
                // within the three frames run next.
                var rock = Host.SpawnItem(room, AbstractPhysicalObject.AbstractObjectType.Rock, 20, 5).realizedObject;
                var slugcat = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 20, 5);
                Host.Run(room, 3);
                if (damaging)
                {
                    Assert.Empty(rock.grabbedBy);
                    // A popped bubble is no longer in the room's update list.
                    Assert.DoesNotContain(bubble, room.updateList);
                    // It pops once, on the first chunk it meets.
                    Assert.Single(room.playedSounds, s => s.sound == SoundID.Water_Nut_Swell);
                    continue;
                }
                // A null-conditional check is needed because unused grasp slots are null.
                Assert.Contains(bubble.grasps, g => g?.grabbed == rock);
                Assert.DoesNotContain(bubble.grasps, g => g?.grabbed == slugcat);
                // A push of 3 a frame for 10 frames moves the bubble about 30 units. The asserts
                // need it more than 10 units right of the tile's centre, with the rock still
                // inside its radius, so the rock travelled with it.
                bubble.Bubble.vel = new Vector2(3f, 0f);
                Host.Run(room, 10);
                Assert.True(Vector2.Distance(rock.firstChunk.pos, bubble.Bubble.pos) < bubble.Bubble.rad);
                Assert.True(bubble.Bubble.pos.x > room.MiddleOfTile(20, 5).x + 10f);
            }
        }

        [Fact]
        public void ABouncingBubbleBouncesOffAWallItMeetsAndPopsOnOneItOnlyTouches()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom(false);
            // The fast bubble starts at x 36 heading right at 8, and the slow one at x 2 heading
            // left at 1. floats is off so neither rises away from its wall.
            var fast = Bubble(room, 36, 14, 16f, floats: false);
            var slow = Bubble(room, 2, 14, 16f, floats: false);
            fast.bblState.bounces = slow.bblState.bounces = true;
            fast.Bubble.vel = new Vector2(8f, 0f);
            slow.Bubble.vel = new Vector2(-1f, 0f);
            Host.Run(room, 20);
            // Ending below -5 means the fast bubble reversed and kept most of its speed of 8.
            Assert.True(fast.Bubble.vel.x < -5f);
            Assert.Contains(fast, room.updateList);
            Assert.DoesNotContain(slow, room.updateList);
        }

        [Fact]
        public void APopStunsWhatIsNearGivesASubmergedSlugcatAirAndOnlyASapphiricPopHurts()
        {
            foreach (bool sapphiric in new[] { false, true })
            {
                UnityEngine.Random.InitState(1);
                var room = Host.NewRoom();
                // The pop test is run once with a plain pop and once with a sapphiric one. Nothing
                // else changes between the two passes.
                var bubble = Bubble(room, 20, 5, 16f, lifetime: 3, sapphiric: sapphiric);
                // The near spider is 2 tiles from the bubble and the far one 10 tiles, so the pop
                // reaches one and not the other.
                var near = Host.Spawn(room, CreatureTemplate.Type.SpitterSpider, 22, 5).realizedCreature;
                var far = Host.Spawn(room, CreatureTemplate.Type.SpitterSpider, 30, 5).realizedCreature;
                var diver = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 18, 5);
                diver.lungs = 0.5f;
                Host.Run(room, 5);
                Assert.DoesNotContain(bubble, room.updateList);
                // A submerged slugcat near the pop gets air, and keeps it.
                Assert.True(diver.airInLungs > 0.6f);
                Assert.True(near.stun > 0);
                // Health below 1 must match the sapphiric flag exactly: a plain pop that hurts
                // fails the first pass.
                Assert.Equal(sapphiric, ((HealthState)near.State).health < 1f);
                Assert.Equal(0, far.stun);
                Assert.Equal(1f, ((HealthState)far.State).health);
            }
        }
    }
}
