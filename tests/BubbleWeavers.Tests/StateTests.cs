/*
 * Tests that the weaver and Impact Bubble states survive their save strings, that a cycle tick
 * forgets what the tests say it should and keeps the rest, and that Winterize and Void set the
 * breed values the tests name. Reload saves a state with ToString, splits it on the <cB> separator
 * and loads the pieces into a fresh state. That fresh state comes from the critob of the same
 * creature type. Count tells how many times a key is written as <cB>key<cC>, so a key written
 * twice is caught. WithColdAndHeat registers two damage types for the span of one test only.
 */
using System.Text.RegularExpressions;
using BubbleWeavers.Creatures;
using BubbleWeavers.Fisobs;
using BubbleWeavers.Objects;
using Fisobs.Creatures;
using UnityEngine;
using Xunit;
using static BubbleWeavers.BWEnums;
using DamageType = Creature.DamageType;

namespace BubbleWeavers.Tests
{
    public class StateTests
    {
        /// <summary>Saves a state and loads it into a fresh one made by the critob, as example/ does.</summary>
        private static T Reload<T>(T state) where T : CreatureState
        {
            // The fresh state is built for the same abstract creature, so only what LoadFromString
            // reads can make it match the saved one.
            var fresh = (T)Critob.ForType(state.creature.creatureTemplate.type).CreateState(state.creature);
            fresh.LoadFromString(Regex.Split(state.ToString(), "<cB>"));
            return fresh;
        }

        private static int Count(string s, string key) => Regex.Matches(s, "<cB>" + key + "<cC>").Count;

        [Fact]
        public void WeaverStateSurvivesSaveAndLoadKeepingUnknownKeys()
        {
            var room = Host.NewRoom();
            var state = (WeaverState)Host.Spawn(room, CreatureType.BubbleWeaver, 10, 12).state;
            state.health = 0.5f;
            state.bubbleSize = 0.75f;
            state.baseBubbleColor = new Color(0.25f, 0.5f, 0.125f, 1f);
            var gift = new EntityID(-1, 7);
            // Two gift memories from the same gifter: one marked as meant for the weaver, and one
            // left undecided as null, so both forMe cases go through the save.
            state.OfferedGifts.Add(new WeaverState.GiftMemory(gift, new EntityID(-1, 8), true));
            state.OfferedGifts.Add(new WeaverState.GiftMemory(new EntityID(-1, 9), new EntityID(-1, 8), null));
            state.DeadFriendIDs.Add(new EntityID(-1, 11));
            state.DeadFriendIDs.Add(new EntityID(-1, 12));
            // A key this mod doesn't know must be carried through the load and written out again.
            state.unrecognizedSaveStrings["OtherMod"] = "x";

            var loaded = Reload(state);
            Assert.Equal(0.5f, loaded.health);
            Assert.Equal(0.75f, loaded.bubbleSize);
            // Only red, green and blue are compared. Alpha is not checked.
            Assert.Equal((0.25f, 0.5f, 0.125f), (loaded.baseBubbleColor.r, loaded.baseBubbleColor.g, loaded.baseBubbleColor.b));
            Assert.True(loaded.GetGiftMemory(gift).forMe);
            Assert.Null(loaded.OfferedGifts[1].forMe);
            Assert.Equal(new EntityID(-1, 8), loaded.OfferedGifts[1].GifterID);
            Assert.Equal(state.DeadFriendIDs, loaded.DeadFriendIDs);
            Assert.Equal("x", loaded.unrecognizedSaveStrings["OtherMod"]);
            // Saved again, every key is written once, the unknown one included.
            Assert.Equal(state.ToString(), loaded.ToString());
            // Both gift memories go under a single OfferedGifts key.
            Assert.Equal(1, Count(loaded.ToString(), "OfferedGifts"));
        }

        [Fact]
        public void ImpactBubbleStateSurvivesSaveAndLoadWithItsNumbersAndFlags()
        {
            var room = Host.NewRoom();
            // Seeds before the abstract creature is made, so anything its state draws at random is
            // the same every run.
            UnityEngine.Random.InitState(3);
            var ac = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(CreatureType.ImpactBubble), null, new WorldCoordinate(room.abstractRoom.index, 5, 5, -1), room.game.GetNewID());
            var state = (ImpactBubbleState)ac.state;
            state.MaxRadius = 17.5f;
            state.radius = 9.25f;
            state.BaseGrowRate = 0.003f;
            state.canGrow = state.sapphiric = state.cold = state.colorAffectedByWater = true;
            state.color = new Color(0.1f, 0.2f, 0.3f);
            state.unrecognizedSaveStrings["OtherMod"] = "y";

            var loaded = Reload(state);
            Assert.Equal(17.5f, loaded.MaxRadius);
            Assert.Equal(9.25f, loaded.radius);
            Assert.Equal(0.003f, loaded.BaseGrowRate);
            Assert.True(loaded.canGrow && loaded.sapphiric && loaded.cold && loaded.colorAffectedByWater);
            // Flags the test never set must load back as false.
            Assert.False(loaded.damaging || loaded.floats || loaded.reinflatable || loaded.voided);
            Assert.Equal(0.2f, loaded.color.g);
            Assert.True(loaded.dead);
            Assert.Equal("y", loaded.unrecognizedSaveStrings["OtherMod"]);
            string again = loaded.ToString();
            Assert.Equal(state.ToString(), again);
            // Counted on the reloaded save, so keys are not written twice after a load.
            Assert.Equal(1, Count(again, "colAffByWater"));
            Assert.Equal(1, Count(again, "maxRad"));
        }

        [Fact]
        public void CycleTickForgetsGiftsAndTemporaryLikeButKeepsDeadFriends()
        {
            var room = Host.NewRoom();
            var state = (WeaverState)Host.Spawn(room, CreatureType.BubbleWeaver, 10, 12).state;
            // One gift memory, one dead friend, and one relationship with both a temporary and a
            // lasting like. The tick must clear the first and the temporary like, and leave the
            // rest alone.
            state.OfferedGifts.Add(new WeaverState.GiftMemory(new EntityID(-1, 7), new EntityID(-1, 8), true));
            state.DeadFriendIDs.Add(new EntityID(-1, 11));
            var rel = state.socialMemory.GetOrInitiateRelationship(new EntityID(-1, 20));
            rel.tempLike = -0.4f;
            rel.like = 0.3f;
            state.CycleTick();
            Assert.Empty(state.OfferedGifts);
            Assert.Single(state.DeadFriendIDs);
            Assert.Equal(0f, rel.tempLike);
            Assert.Equal(0.3f, rel.like);
        }

        [Fact]
        public void CycleTickBarelyMovesAFirmLikeOfAPlayer()
        {
            // The pull toward the community's standing is at most a quarter of (1 - like^0.8) of the way
            // to a target within -1..1: from 0.8 that is under 0.08, whatever the standing.
            var room = Host.NewRoom();
            var player = Host.Spawn(room, CreatureTemplate.Type.Slugcat, 5, 12);
            var state = (WeaverState)Host.Spawn(room, CreatureType.BubbleWeaver, 10, 12).state;
            var rel = state.socialMemory.GetOrInitiateRelationship(player.ID);
            rel.like = 0.8f;
            state.CycleTick();
            // 0.72 to 0.88 is 0.8 plus or minus the 0.08 bound worked out above.
            Assert.InRange(rel.like, 0.72f, 0.88f);
        }

        /// <summary>Cold and Heat are not game damage types here; they are registered for a test and removed after.</summary>
        private static void WithColdAndHeat(System.Action<int, int> test)
        {
            var cold = new DamageType("Cold", true);
            var heat = new DamageType("Heat", true);
            // The two types are unregistered in reverse order in finally, so a failed assertion
            // doesn't leave them in the enum for other tests.
            try { test(cold.Index, heat.Index); }
            finally { heat.Unregister(); cold.Unregister(); }
        }

        [Fact]
        public void WinterizeChangesTheValuesItsCommentsName()
        {
            var bw = new BWBreedParams(CreatureType.BubbleWeaver);
            bw.Winterize();
            // Winterize with no Cold or Heat registered: the explosion piercing pair becomes 0.9
            // and 1.2, and the shield cooldown becomes 480.
            Assert.Equal(0.36f, bw.Jump_PreJumpTrackingAccuracy, 5);
            Assert.Equal(-0.1f, bw.Jump_Floatiness, 5);
            Assert.Equal(15, bw.Jump_MaxCooldownVariation);
            Assert.Equal(-1.5f, bw.Dodge_ExtraJumpForce, 5);
            Assert.Equal(0.9f, bw.Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 0], 5);
            Assert.Equal(1.2f, bw.Shield_DamageTypesThatPierce[DamageType.Explosion.Index, 1], 5);
            Assert.Equal(480, bw.Shield_BaseCooldown);
            Assert.True(bw.CanBiteWithProlongedContact[1]);
            // Without a Cold damage type the water shield stays water.
            Assert.Equal(DamageType.Water, bw.Shield_Element);

            WithColdAndHeat((cold, heat) =>
            {
                var sw = new BWBreedParams(CreatureType.SapphiricWeaver);
                var plain = new BWBreedParams(CreatureType.BubbleWeaver);
                sw.Winterize();
                plain.Winterize();
                Assert.Equal(0.15f, sw.Jump_Floatiness, 5);
                Assert.Equal(30, sw.Jump_MaxCooldownVariation);
                Assert.Equal(960, sw.Shield_BaseCooldown);
                // With Heat registered, the sapphiric weaver's heat multiplier ends at 0.75 while
                // the plain weaver's ends at 1.125. The plain weaver also gets 0.75 against cold,
                // and Cold as its shield element.
                Assert.Equal(0.75f, sw.Shield_DamageTypeMultipliers[heat], 5);
                Assert.Equal(1.125f, plain.Shield_DamageTypeMultipliers[heat], 5);
                Assert.Equal(0.75f, plain.Shield_DamageTypeMultipliers[cold], 5);
                Assert.Equal("Cold", plain.Shield_Element.value);
            });
        }

        [Fact]
        public void VoidChangesTheValuesItsCommentsNameAndWipesEarlierTuning()
        {
            var bw = new BWBreedParams(CreatureType.BubbleWeaver);
            var sw = new BWBreedParams(CreatureType.SapphiricWeaver);
            bw.Winterize();
            // Void after Winterize: every multiplier and piercing value returns to 1, the element
            // becomes Explosion and shield health drops to 0, so nothing from Winterize survives.
            bw.Void();
            sw.Void();
            // A regen threshold of -1 is below any health a state can hold.
            Assert.Equal(-1f, sw.Health_MinHPNeededForRegen);
            Assert.Equal(35, sw.Jump_BaseCooldown);
            Assert.Equal(20, sw.Jump_InterruptCooldown);
            for (int i = 0; i < DamageType.values.Count; i++)
            {
                Assert.Equal(1f, bw.Shield_DamageTypeMultipliers[i]);
                Assert.Equal(1f, bw.Shield_DamageTypesThatPierce[i, 0]);
                Assert.Equal(1f, bw.Shield_DamageTypesThatPierce[i, 1]);
            }
            Assert.Equal(DamageType.Explosion, bw.Shield_Element);
            Assert.Equal(0f, bw.Shield_Health);

            var plain = new BWBreedParams(CreatureType.BubbleWeaver);
            plain.Void();
            // The voided plain weaver's jump cooldowns, 17 and 10, are about half the sapphiric
            // weaver's 35 and 20.
            Assert.Equal(17, plain.Jump_BaseCooldown);
            Assert.Equal(10, plain.Jump_InterruptCooldown);
            Assert.Equal(1.03125f, plain.Bubbles_ChargeRateMultiplierAfterFirstBubble, 4);

            // A voided weaver regains health however badly hurt it is; an unvoided one needs more than none.
            var room = Host.NewRoom();
            var state = (WeaverState)Host.Spawn(room, CreatureType.BubbleWeaver, 10, 12).state;
            state.health = 0f;
            // Params on a freshly spawned weaver are not voided, so at health 0 there is no regen
            // and health stays 0.
            state.HealthUpdate();
            Assert.Equal(0f, state.health);
            state.Params = plain;
            state.HealthUpdate();
            // With the voided params, one update from 0 adds exactly one regen step, 1 /
            // Health_RegenTime.
            Assert.Equal(1f / plain.Health_RegenTime, state.health, 6);
        }
    }
}
