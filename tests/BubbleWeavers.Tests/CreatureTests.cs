/*
 * Tests weaver creatures end to end. Each test spawns them in a fresh room through Host, steps the
 * simulation tick by tick, and reads AI, shield and graphics state from per-tick callbacks. Every
 * test seeds UnityEngine.Random with a fixed value before building its room, so AI choices and
 * random rolls repeat from run to run; the outcomes asserted here hold for that seeding. The
 * Weaver helper overwrites the shield size after spawning, and Hold pins a weaver's chunks in
 * place every tick so its graphics can be watched without physics moving it. Tests that loop over
 * weaver types or water settings rebuild the room and reseed on each pass, so the cases stay
 * independent.
 */
using System;
using System.Linq;
using BubbleWeavers.Creatures;
using BubbleWeavers.Objects;
using UnityEngine;
using Xunit;
using static BubbleWeavers.BWEnums;

namespace BubbleWeavers.Tests
{
    public class CreatureTests
    {
        /// <summary>
        /// Spawns at tile (10, 5) and then overwrites bubbleSize: 1 gives a full shield and 0 gives
        /// none, which the regrowth and payment tests need as a starting point.
        /// </summary>
        static Weaver Weaver(Room room, CreatureTemplate.Type type, float shield = 1f)
        {
            var w = Host.Spawn<Weaver>(room, type, 10, 5);
            w.BWState.bubbleSize = shield;
            return w;
        }

        [Fact]
        public void BubbleWeaverHuntsWhatAnnoysItJumpsBitesSpitsAndIsDrawn()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            var w = Weaver(room, CreatureType.BubbleWeaver);
            var prey = Host.Spawn(room, CreatureTemplate.Type.SpitterSpider, 25, 3).realizedCreature;
            // Precondition: the weaver only hunts the spider if it antagonizes it, and without
            // this check a wrong relationship would show up only as an unexplained failure of the
            // combined assert below.
            Assert.Equal(CreatureTemplate.Relationship.Type.Antagonizes, w.Template.CreatureRelationship(prey.Template).type);
            var health = (HealthState)prey.State;
            bool hunted = false, charged = false, jumped = false, bit = false;
            float lastHealth = health.health;
            int bubbles = 0;
            // The flags are ORed across ticks, so each behaviour only has to happen on some tick
            // of the 250, not all on the same tick.
            Host.Run(room, 250, () =>
            {
                hunted |= w.AI.behavior == WeaverAI.Behavior.Hunt && w.AI.CurrentPrey == prey.abstractCreature;
                charged |= w.jump_charge > 0f;
                jumped |= w.jump_ing;
                // The grab is a bite: the prey is hurt on the tick it is caught.
                bit |= w.Grip?.grabbed == prey && health.health < lastHealth;
                lastHealth = health.health;
                // Keeps the peak number of live bubbles from this weaver's head rather than the
                // last count, because bubbles can pop before the run ends.
                bubbles = Math.Max(bubbles, room.updateList.OfType<ImpactBubble>().Count(b => b.creator == w.Head));
            });
            Assert.True(hunted && charged && jumped && bit);
            // A plain weaver never has more than three of its bubbles alive at once, and it must
            // have spat at least one.
            Assert.InRange(bubbles, 1, 3);

            // Single fails if the first camera holds no leaser for the weaver's graphics module or
            // holds more than one.
            var leaser = room.game.cameras[0].spriteLeasers.Single(s => s.drawableObject == w.graphicsModule);
            // Only sprites whose atlas name starts with "BubbleWeavers_" are checked, so the
            // game's own sprites are left out.
            var own = leaser.sprites.Where(s => s.element.atlas.name.StartsWith("BubbleWeavers_")).ToList();
            Assert.Contains(own, s => s.element.name == "BubbleWeaverFrill");
            Assert.Contains(own, s => s.element.name.StartsWith("BubbleWeaverLeg"));
            // Sprite x, y are screen coordinates, so the bubble's room position is shifted by the
            // camera position before the distances are compared.
            Vector2 onScreen = w.Bubble.pos - room.game.cameras[0].pos;
            // Every own sprite except the CustomFSprite ones must lie within 100 px of the bubble
            // on screen.
            Assert.All(own.Where(s => !(s is CustomFSprite)), s => Assert.True(Vector2.Distance(new Vector2(s.x, s.y), onScreen) < 100f));
        }

        [Fact]
        public void AJumpChargedAtPreyThatGoesIntoADenIsDropped()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            var w = Weaver(room, CreatureType.BubbleWeaver);
            var prey = Host.Spawn(room, CreatureTemplate.Type.SpitterSpider, 25, 3);
            // Steps one tick at a time, for at most 250 ticks, and stops on the first tick where
            // the weaver is both charging and jump-attacking, so the den move lands exactly
            // between that tick and the next.
            for (int i = 0; i < 250 && !(w.jump_charge > 0f && w.Jump_Attacking); i++) Host.Run(room, 1);
            Assert.Same(prey, w.AI.CurrentPrey);
            // Between two of the weaver's ticks the prey goes into a den, while it still counts as seen.
            room.abstractRoom.MoveEntityToDen(prey);
            Host.Run(room, 1);
            // The charge must be back to exactly zero after one tick, which means the jump was
            // dropped and not carried on.
            Assert.Equal(0f, w.jump_charge);
        }

        [Fact]
        public void SapphiricWeaverSpitsTwoMoreAtPreyItOnlyEatsWhereABubbleWeaverDoesNot()
        {
            // Both types get the same seed and scene; the BubbleWeaver pass is the control that
            // must not spit.
            foreach (var type in new[] { CreatureType.SapphiricWeaver, CreatureType.BubbleWeaver })
            {
                UnityEngine.Random.InitState(1);
                var room = Host.NewRoom();
                var w = Weaver(room, type);
                var slugcat = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 30, 3);
                int volley = 0, asked = 0, bubbles = 0;
                Host.Run(room, 40, () =>
                {
                    // Only the first volley is recorded: the tick on which bubbles_toSpit first
                    // turns positive.
                    if (volley == 0 && w.bubbles_toSpit > 0)
                    {
                        // The AI asks for 1 to 3 bubbles by the prey's intensity.
                        float i = w.AI.ObjectRelationship(slugcat.abstractCreature).intensity;
                        // If i is above 1, one is taken off; the result is lerped from 1 to 4,
                        // truncated and capped at 3. For example, i = 0.5 gives 2.5, so 2; i = 1.2
                        // uses 0.2 and gives 1.6, so 1; i = 1 gives 4, capped to 3.
                        asked = Math.Min(3, (int)Mathf.Lerp(1, 4, i - (i > 1f ? 1 : 0)));
                        volley = w.bubbles_toSpit;
                    }
                    // This is overwritten every tick, so it holds the count from the last tick; it
                    // counts only bubbles from this head whose sapphiric flag matches the weaver's
                    // own.
                    bubbles = room.updateList.OfType<ImpactBubble>().Count(b => b.creator == w.Head && b.bblState.sapphiric == w.SapphiricWeaver);
                });
                Assert.Equal(CreatureTemplate.Relationship.Type.Eats, w.AI.ObjectRelationship(slugcat.abstractCreature).type);
                // In the dark room only the Sapphiric glows.
                Assert.Equal(type == CreatureType.SapphiricWeaver, room.updateList.Exists(o => o is LightSource l && l.tiedToObject == w));
                // The Sapphiric volley is exactly two more than asked: an ask of 2 becomes 4. The
                // BubbleWeaver also Eats the slugcat, yet it must start no volley and leave no
                // bubble in 40 ticks.
                if (type == CreatureType.SapphiricWeaver)
                {
                    Assert.Equal(asked + 2, volley);
                    Assert.True(bubbles >= 1);
                }
                else Assert.True(volley == 0 && bubbles == 0);
            }
        }

        [Fact]
        public void BothWeaversFleeWhatTheyFearAndTheSapphiricDodgesAway()
        {
            foreach (var type in new[] { CreatureType.BubbleWeaver, CreatureType.SapphiricWeaver })
            {
                UnityEngine.Random.InitState(1);
                var room = Host.NewRoom();
                var w = Weaver(room, type);
                var lizard = Host.Spawn(room, CreatureTemplate.Type.RedLizard, 25, 3).realizedCreature;
                // Precondition: both types must be Afraid of the red lizard, or Flee would never
                // be chosen.
                Assert.Equal(CreatureTemplate.Relationship.Type.Afraid, w.Template.CreatureRelationship(lizard.Template).type);
                // Measured between the bubble chunk and the lizard's main chunk before any tick
                // runs.
                float before = Vector2.Distance(w.Bubble.pos, lizard.mainBodyChunk.pos);
                bool fled = false, dodged = false;
                Host.Run(room, 25, () =>
                {
                    fled |= w.AI.behavior == WeaverAI.Behavior.Flee && w.AI.CurrentThreat == lizard.abstractCreature;
                    dodged |= w.jump_dodging && w.AI.behavior == WeaverAI.Behavior.Flee;
                });
                Assert.True(fled);
                // Choosing Flee is not enough: within 25 ticks the weaver must also open the gap
                // by more than 40 px.
                Assert.True(Vector2.Distance(w.Bubble.pos, lizard.mainBodyChunk.pos) > before + 40f);
                // This checks both ways: the Sapphiric must dodge while fleeing, and a plain
                // weaver that dodges fails the test too.
                Assert.Equal(type == CreatureType.SapphiricWeaver, dodged);
            }
        }
        [Fact]
        public void ShieldRegrowsOnlyInWater()
        {
            // Both passes start with an empty shield; after 60 ticks only the room with water may
            // have grown it above zero.
            foreach (bool water in new[] { true, false })
            {
                UnityEngine.Random.InitState(1);
                var room = Host.NewRoom(water);
                var w = Weaver(room, CreatureType.BubbleWeaver, 0f);
                Host.Run(room, 60);
                Assert.Equal(water, w.BWState.bubbleSize > 0f);
            }
        }

        [Fact]
        public void SpitIsRefusedWhileTheShieldCannotPayForAShot()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom(water: false);
            var w = Weaver(room, CreatureType.BubbleWeaver, 0f);
            // The cost of one shot, taken from the breed parameters.
            float cost = w.Params.Bubbles_ShieldDrainPerShot;
            w.shield_Inflate = 1f;
            // Holding exactly one shot's cost is not enough: on the next tick the queued spit is
            // cleared and bubble_cooldown is set to Bubbles_InterruptCooldown.
            w.BWState.bubbleSize = cost;
            w.InitiateSpit(1, w.Head);
            Host.Run(room, 1);
            Assert.Equal(0, w.bubbles_toSpit);
            Assert.Equal(w.Params.Bubbles_InterruptCooldown, w.bubble_cooldown);

            Host.Run(room, 20);
            // With twice the cost, exactly one bubble is spat and the shield ends below what it
            // started with.
            w.BWState.bubbleSize = cost * 2f;
            w.InitiateSpit(1, w.Head);
            Host.Run(room, 30);
            Assert.Single(room.updateList.OfType<ImpactBubble>());
            Assert.True(w.shield_Amount < cost * 2f);
        }

        [Fact]
        public void AShieldWithNoElementStillPaysForASpitAndHurtsACreatureInsideIt()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom(water: false);
            var w = Weaver(room, CreatureType.BubbleWeaver);
            w.shield_Inflate = 1f;
            // With no shield element, spitting must still take its cost from the shield.
            w.Params.Shield_Element = null;
            // A nonzero damage rate, so DamageCreature has something to deal when it is called
            // directly below.
            w.Params.Shield_DPSToCreaturesInside = 0.01f;
            w.InitiateSpit(1, w.Head);
            Host.Run(room, 30);
            Assert.Single(room.updateList.OfType<ImpactBubble>());
            Assert.True(w.shield_Amount < 1f);

            var lizard = Host.Spawn<Creature>(room, CreatureTemplate.Type.GreenLizard, 10, 5);
            w.DamageCreature(lizard);
            Assert.True(((HealthState)lizard.State).health < 1f);
        }

        [Fact]
        public void AWeaverEscapesTheComingRainIntoItsDen()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            var w = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 5, 1);
            // The rain timer is set 200 ticks short of the cycle length; within 100 ticks the
            // weaver must have switched to EscapeRain and be in its den.
            room.world.rainCycle.timer = room.world.rainCycle.cycleLength - 200;
            Host.Run(room, 100);
            Assert.Equal(WeaverAI.Behavior.EscapeRain, w.AI.behavior);
            Assert.True(w.abstractCreature.InDen);
        }

        [Fact]
        public void AWeaverCarriesItsPreyHomeIntoItsDen()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            var w = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 6, 1);
            var prey = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 5, 1);
            // The slugcat is killed before the grab, so the weaver carries a corpse; after 300
            // ticks both must be in the den with ReturnPrey as the behaviour.
            prey.Die();
            w.Grab(prey, 0, 0, Creature.Grasp.Shareability.CanNotShare, 1f, true, true);
            Host.Run(room, 300);
            Assert.Equal(WeaverAI.Behavior.ReturnPrey, w.AI.behavior);
            Assert.True(w.abstractCreature.InDen);
            Assert.True(prey.abstractCreature.InDen);
        }

        [Fact]
        public void AWeaverUnderPlayerControlSpitsNothingOnTheThrowInput()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom(water: false);
            var w = Weaver(room, CreatureType.BubbleWeaver);
            w.shield_Inflate = 1f;
            // A player-style throw input with the shield already inflated: after 30 ticks no spit
            // may be queued and no ImpactBubble may exist.
            w.inputWithDiagonals = new Player.InputPackage { thrw = true };
            Host.Run(room, 30);
            Assert.Equal(0, w.bubbles_toSpit);
            Assert.Empty(room.updateList.OfType<ImpactBubble>());
        }

        [Fact]
        public void ShieldTakesHitsForTheBodyPopsWhenEmptiedAndRegrowsOnlyAfterItsCooldown()
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom();
            var w = Weaver(room, CreatureType.BubbleWeaver);
            // Runs 25 ticks before the first hit; the asserts that follow need the shield active
            // by then.
            Host.Run(room, 25);
            WeaverState state = w.BWState;
            // A 0.2 blunt hit to the head is taken by the shield: the shield amount drops and
            // health stays at 1.
            w.Violence(null, null, w.Head, null, Creature.DamageType.Blunt, 0.2f, 0f);
            Assert.True(w.shield_Active && w.shield_Amount < 1f);
            Assert.Equal(1f, state.health);

            // A hit of 2 empties the shield, so it pops and shield_Cooldown is set to
            // Shield_BaseCooldown, and the excess still does not reach health.
            w.Violence(null, null, w.Head, null, Creature.DamageType.Blunt, 2f, 0f);
            Assert.False(w.shield_Active);
            Assert.Equal(1f, state.health);
            Assert.Equal(w.Params.Shield_BaseCooldown, w.shield_Cooldown);
            // After 100 more ticks the shield is still at zero, so regrowth is held off during the
            // cooldown.
            Host.Run(room, 100);
            Assert.Equal(0f, w.shield_Amount);

            // With no shield the body takes the hit.
            w.Violence(null, null, w.Head, null, Creature.DamageType.Blunt, 0.2f, 0f);
            Assert.True(state.health < 1f);

            // Air given from a grown shield drains it, and what cannot pay for another tick pops.
            var slugcat = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 10, 5);
            slugcat.airInLungs = 0.5f;
            // Regen is turned off so the shield cannot refill while air is being given.
            w.shield_CanRegen = false;
            // The shield drains Shield_Health / Shield_MaxAirTime per tick given, so this is 1.5
            // ticks' worth: one tick is paid and the half that remains pops, leaving exactly 0.
            state.bubbleSize = 1.5f * w.Params.Shield_Health / w.Params.Shield_MaxAirTime;
            w.ReplenishAirToCreature(slugcat);
            Assert.True(slugcat.airInLungs > 0.5f);
            Assert.Equal(0f, state.bubbleSize);
        }

        /// <summary>Holds a weaver in the air at tile (x, 13), its head 8 px from its bubble along facing, and calls back each tick.</summary>
        static void Hold(int x, Vector2 facing, int ticks, Action<WeaverGraphics> each)
        {
            UnityEngine.Random.InitState(1);
            var room = Host.NewRoom(water: false);
            // Built with an empty shield in a dry room, with the bubble at the middle of tile (x,
            // 13).
            var w = Weaver(room, CreatureType.BubbleWeaver, 0f);
            Vector2 p = room.MiddleOfTile(x, 13);
            Host.Run(room, ticks, () =>
            {
                // Overwriting the positions and zeroing all chunk velocities every tick keeps the
                // weaver fixed whatever the physics does, so only the graphics module moves.
                w.Head.pos = p + facing * 8f;
                w.Back.pos = p - facing * 8f;
                w.Bubble.pos = p;
                foreach (var c in w.bodyChunks) c.vel = Vector2.zero;
                each((WeaverGraphics)w.graphicsModule);
            });
        }

        [Fact]
        public void AHeldWeaverFansItsLegsToOneSideLeansTowardTheWallBesideItAndOnlySomeHaveADeadLeg()
        {
            // Facing sideways, the legs reach to one side of the body once they have settled.
            int above = 0, below = 0, tick = 0;
            Hold(20, new Vector2(1f, 0f), 100, g =>
            {
                // The first 50 ticks are skipped while the legs settle; only the last 50 are
                // counted.
                if (tick++ < 50) return;
                above += g.legs.Cast<Limb>().Count(l => l.pos.y > g.BW.Bubble.pos.y);
                below += g.legs.Cast<Limb>().Count(l => l.pos.y < g.BW.Bubble.pos.y);
            });
            // Over 90% of the counted leg samples must fall on one side of the bubble, either
            // above or below.
            Assert.True(Math.Max(above, below) > 0.9f * (above + below));

            // Upright beside a wall, the body flip leans toward it.
            float left = 0f, right = 0f;
            // bodyFlip is summed over 100 ticks at tiles 1 and 38; the sum must be negative at
            // tile 1 and positive at tile 38.
            Hold(1, new Vector2(0f, 1f), 100, g => left += g.bodyFlip);
            Hold(38, new Vector2(0f, 1f), 100, g => right += g.bodyFlip);
            Assert.True(left < 0f && right > 0f);

            // About one weaver in three has a dead leg.
            var room = Host.NewRoom();
            int dead = 0;
            // No tick runs here, so the graphics module is created explicitly to roll its dead
            // leg; the rolls continue from the generator state left by the last Hold.
            for (int i = 0; i < 6; i++)
            {
                var w = Weaver(room, CreatureType.BubbleWeaver);
                w.InitiateGraphicsModule();
                // A deadLeg.x of 0 or more marks a weaver that has a dead leg.
                if (((WeaverGraphics)w.graphicsModule).deadLeg.x >= 0) dead++;
            }
            // Out of six weavers, anything from one to five passes; only all or none fails.
            Assert.InRange(dead, 1, 5);
        }
    }
}
