/*
 * These are MonoMod hooks on game methods, plus one IL patch; almost all of them run orig before
 * or after their own logic. The Weapon constructor hook gives each weapon a WeaponInfo entry in
 * CWT. The Weapon.Update hook reads that entry to pull a spear back out of a bubble recorded as
 * hit during its throw. The other hooks let players eat weavers and let submerged BubbleGrass grow
 * a weaver's bubble while befriending whoever holds it. They also keep impact bubbles and shielded
 * weavers out of a Spear.HitSomething branch, decay social memory in abstract weavers, handle den
 * stashing and gift memory, apply void and winter flags, and let king tusks pop bubbles and
 * trigger weaver dodges.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using BubbleWeavers.Creatures;
using BubbleWeavers.Objects;
using BubbleWeavers.Trackers;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MoreSlugcats;
using RWCustom;
using HUD;
using UnityEngine;
using static KingTusks.Tusk;
using static PathCost.Legality;
using static UnityEngine.Random;
using static SocialMemory;

namespace BubbleWeavers
{
    public static class Hooks
    {
        /// <summary>
        /// Each += adds another handler, so calling this a second time would run every hook twice
        /// per call.
        /// </summary>
        public static void Apply()
        {
            On.Weapon.ctor += KeepTrackOfBubbleWeaversHit;
            On.Weapon.Update += ClearListOfBWsHit;
            On.Player.EatMeatOmnivoreGreenList += CONSUME_THINE_SPIDERY_FLESH;
            On.BubbleGrass.Update += GrowBWBubble;
            // This patches the IL of Spear.HitSomething instead of wrapping the call like the
            // other hooks.
            NoFoodFromBubblesForSpearmaster();
            On.PreyTracker.TrackedPrey.Update += EdgeCase_with_atPositionButCantSeeCounter;
            On.AbstractCreature.IsVoided += VoidWeavers;
            On.AbstractCreature.Update += AbstractWeaverUpdate;
            On.AbstractCreature.OpportunityToEnterDen += StashItemsBroughtToDen;
            On.AbstractCreature.IsEnteringDen += ForgetAboutItemsBroughtToDen;
            On.AbstractCreature.setCustomFlags += WeaverTags;
            On.KingTusks.Tusk.ShootUpdate += ImNotILHookingThisForEverySingleArmoredCreatureIMake;
        }

        /// <summary>
        /// Runs orig first so the weapon is fully built, then adds its WeaponInfo; the TryGetValue
        /// guard matters because ConditionalWeakTable.Add throws on a key that is already present.
        /// </summary>
        public static void KeepTrackOfBubbleWeaversHit(On.Weapon.orig_ctor orig, Weapon wpn, AbstractPhysicalObject absObj, World world)
        {
            orig.Invoke(wpn, absObj, world);
            if (!CWT.WeaponData.TryGetValue(wpn, out _))
                CWT.WeaponData.Add(wpn, new CWT.WeaponInfo());
        }

        public static void ClearListOfBWsHit(On.Weapon.orig_Update orig, Weapon wpn, bool eu)
        {
            orig.Invoke(wpn, eu);

            // Returns early for weapons with no entry or no recorded bubble hits, so most weapons
            // cost only one table lookup per update.
            if (wpn == null || !CWT.WeaponData.TryGetValue(wpn, out CWT.WeaponInfo info) || info.BubblesHitDuringFlight.Count == 0) return;

            // Detect when spear hits a bubble
            if (wpn.abstractPhysicalObject.stuckObjects.Count > 0)
            {
                for (int i = 0; i < wpn.abstractPhysicalObject.stuckObjects.Count; i++)
                {
                    // Matches only a spear stick whose A is this weapon and whose B is a realized
                    // object in the hit list, meaning the spear is lodged in a bubble it struck
                    // during this throw.
                    if (wpn.abstractPhysicalObject.stuckObjects[i] is AbstractPhysicalObject.AbstractSpearStick spearStick
                    && spearStick.A == wpn.abstractPhysicalObject && spearStick.B.realizedObject != null
                    && info.BubblesHitDuringFlight.Contains(spearStick.B.realizedObject))
                    {
                        // Deactivating the stick and switching to Free mode pulls the spear out so
                        // it moves on instead of staying embedded.
                        wpn.abstractPhysicalObject.stuckObjects[i].Deactivate();
                        wpn.ChangeMode(Weapon.Mode.Free);
                        // A zero vector means no velocity was saved; otherwise the saved velocity
                        // is applied once and reset, so a later stick cannot reuse it.
                        if (info.velOnBubbleHit != new Vector2())
                        {
                            wpn.firstChunk.vel = info.velOnBubbleHit;
                            info.velOnBubbleHit = new Vector2();
                        }
                        // Only the first matching stick is released per update.
                        break;
                    }
                }
            }

            // The list only lasts for one throw: any mode other than Thrown empties it, and after
            // the release above the mode is Free, so the list is cleared in the same update.
            if (!(wpn.mode == Weapon.Mode.Thrown)) info.BubblesHitDuringFlight.Clear();
        }

        public static bool CONSUME_THINE_SPIDERY_FLESH(On.Player.orig_EatMeatOmnivoreGreenList orig, Player self, Creature ctr)
        {
            // Any Weaver counts as edible, whatever orig would decide for it.
            if (ctr is Weaver)
                return true;

            else return orig(self, ctr);
        }

        public static void GrowBWBubble(On.BubbleGrass.orig_Update orig, BubbleGrass grs, bool eu)
        {
            Weaver weaver;

            // Decided before orig runs, from the grass being more than 0.9 submerged. A holding
            // player who is surface-swimming with more than half their air cancels it.
            bool bubblefied = grs?.room != null && grs.firstChunk.submersion > 0.9f;
            if (bubblefied && grs.grabbedBy.Count > 0 && grs.grabbedBy[0].grabber is Player player && player.animation == Player.AnimationIndex.SurfaceSwim && player.airInLungs > 0.5f)
                bubblefied = false;

            orig(grs, eu);

            if (!bubblefied) return;

            for (int i = 0; i < grs.room.abstractRoom.creatures.Count; i++)
            {
                // Skips unrealized creatures and non-weavers. It also skips weavers below 0.75
                // submersion and weavers whose bubble is farther from the grass than both radii
                // plus 100.
                if (grs.room.abstractRoom.creatures[i].realizedCreature == null
                || ((weaver = grs.room.abstractRoom.creatures[i].realizedCreature as Weaver) == null || weaver.Submersion < 0.75f)
                || (!(Custom.DistLess(grs.firstChunk.pos, weaver.Bubble.pos, grs.firstChunk.rad + 100f + weaver.Bubble.rad))))
                    continue;

                // Growth is scaled by submersion: a fully submerged weaver gains 0.0025 per frame,
                // one at 0.75 gains about 0.0019, up to a full shield.
                weaver.BWState.bubbleSize = Mathf.Min(1f, weaver.BWState.bubbleSize + 0.0025f * weaver.Submersion);

                // Only when the grass is held does the weaver's relationship with the holder
                // change; this happens on every frame that the bubble grows.
                if (grs.grabbedBy.Count > 0 && grs.grabbedBy[0]?.grabbed != null)
                {
                    // The relationship is keyed by the grabber's abstract ID, so it persists in
                    // the weaver's state rather than its AI.
                    Relationship relationship = weaver.BWState.socialMemory.GetOrInitiateRelationship(grs.grabbedBy[0].grabber.abstractPhysicalObject.ID);
                    float influenceStep = 0.00025f;
                    // Reduce fear from grabbers
                    if (relationship.tempFear > -1)
                    {
                        // With influenceStep at 0.00025, fear falls by 0.00125 per frame while afraid and
                        // by 0.0005 otherwise.
                        float fearOffset = -influenceStep * (relationship.tempFear > 0 ? 5f : 2f);
                        relationship.InfluenceTempFear(fearOffset);// tempFear - boost fear reduction if already afraid, lower if currently fearless
                        // Once tempFear is 0.1 or more away from fear, fear snaps to tempFear
                        // instead of drifting toward it.
                        if (Mathf.Abs(relationship.fear - relationship.tempFear) >= 0.1f)
                        {
                            relationship.fear = relationship.tempFear;
                        }
                    }

                    // Increase tempLike towards max like
                    if (relationship.like < 1)
                    {
                        // While tempLike is negative it rises at twice the step, so an existing
                        // dislike is undone faster than new liking builds.
                        relationship.InfluenceTempLike(relationship.tempLike < 0 ? influenceStep * 2f : influenceStep);
                        // Reaching 0.1 banks tempLike: it is added to like, half of it is added to
                        // know, and then it resets to zero to start accumulating again.
                        if (relationship.tempLike >= 0.1f)
                        {
                            relationship.InfluenceLike(relationship.tempLike);
                            relationship.InfluenceKnow(relationship.tempLike / 2f);
                            relationship.tempLike = 0;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The check is inserted after the GarbageWorm type test on local 4. When the new check is
        /// true, it jumps to the same label, so impact bubbles and weavers with an active or
        /// just-active shield take the GarbageWorm path.
        /// </summary>
        public static void NoFoodFromBubblesForSpearmaster()
        {
            IL.Spear.HitSomething += (il) =>
            {
                ILCursor cursor = new ILCursor(il);

                ILLabel label = null;
                // MoveType.After places the cursor past brtrue, so the inserted test only runs
                // when the GarbageWorm test fell through.
                if (cursor.TryGotoNext(
                    MoveType.After,
                    x => x.MatchLdloc(4),
                    x => x.MatchIsinst<GarbageWorm>(),
                    x => x.MatchBrtrue(out label)
                    ))
                {
                    // Reloads local 4 as the delegate's Creature argument; the delegate's bool
                    // result feeds the new brtrue.
                    cursor.Emit(OpCodes.Ldloc, 4);
                    cursor.EmitDelegate<Func<Creature, bool>>((ctr) =>
                    {
                        return ctr is ImpactBubble || (ctr is Weaver weaver && (weaver.shield_Active || weaver.shield_lastActive));
                    });
                    cursor.Emit(OpCodes.Brtrue, label);
                }
                else
                    Plugin.logger.LogError("[Bubble Weavers] IL hook regarding Spearmaster and bubbles broke!");
            };
        }

        // Fix an edgecase NPE I've noticed afterwards
        // Appears to be present when the weaver is leaving the room alone and chasing the player, with some pathfinding issues present which I cannot work around; accompanied with a NullReferenceException at VisualContact
        public static void EdgeCase_with_atPositionButCantSeeCounter(On.PreyTracker.TrackedPrey.orig_Update orig, PreyTracker.TrackedPrey prey)
        {
            // Owners whose AI is not a WeaverAI go straight to orig with no extra checks.
            if (prey?.owner?.AI is not WeaverAI weaverAI)
            {
                orig(prey);
                return;
            }

            bool preyLeftBestGuess = false;
            // The check is computed before orig, so it sees lastBestGuessPos as it was before this
            // update. It holds when the prey has moved off a best guess that hasn't changed, and
            // both the weaver and its path destination are within 5 tiles of that guess in its
            // room. The realized room must also report visual contact with it.
            WorldCoordinate bestGuess = prey.critRep.BestGuessForPosition();
            if (prey.lastBestGuessPos != prey.critRep.representedCreature.pos && prey.lastBestGuessPos == bestGuess && weaverAI.creature.pos.room == bestGuess.room && weaverAI.creature.pos.Tile.FloatDist(bestGuess.Tile) < 5f && weaverAI.pathFinder != null && weaverAI.pathFinder.GetDestination.room == bestGuess.room && weaverAI.pathFinder.GetDestination.Tile.FloatDist(bestGuess.Tile) < 5f && !(weaverAI.creature.Room.realizedRoom is null) && weaverAI.creature.Room.realizedRoom.VisualContact(weaverAI.creature.pos, bestGuess))
                preyLeftBestGuess = true;

            orig(prey);

            if (preyLeftBestGuess)
            {
                // After orig, subtracting 6 holds back atPositionButCantSeeCounter for that
                // situation.
                prey.atPositionButCantSeeCounter -= 6;
            }
        }

        public static bool VoidWeavers(On.AbstractCreature.orig_IsVoided orig, AbstractCreature absCtr)
        {
            // With MSC on, any void creature descended from BubbleWeaver counts as voided; every
            // other case is left to orig.
            if (ModManager.MSC && absCtr.voidCreature && absCtr.creatureTemplate.TopAncestor().type == BWEnums.CreatureType.BubbleWeaver)
                return true;

            return orig(absCtr);
        }

        public static void AbstractWeaverUpdate(On.AbstractCreature.orig_Update orig, AbstractCreature absCtr, int time)
        {
            // Runs only while a weaver is abstract, with no realized creature.
            if (absCtr?.state is WeaverState state && absCtr.realizedCreature == null)
            {
                // HealthUpdate runs only for a bubble size strictly between 0 and 1, so an empty
                // or full bubble is skipped.
                if (state.bubbleSize > 0 && state.bubbleSize < 1)
                {
                    state.HealthUpdate();
                }

                if (state.socialMemory.relationShips.Count > 0)
                {
                    for (int r = 0; r < state.socialMemory.relationShips.Count; r++)
                    {
                        // Relationships with zero tempLike and no positive tempFear are left
                        // alone.
                        if (state.socialMemory.relationShips[r].tempLike == 0 && state.socialMemory.relationShips[r].tempFear <= 0) continue;

                        // Altered copy of ArtificialIntelligence.UpdateTemperedRelationships as updating tempLike there is whack
                        // Like trends towards zero
                        Relationship relationship = state.socialMemory.relationShips[r];

                        // Decays toward zero by 0.01/2400 per update from either side; a remainder
                        // at or below that step is zeroed in one go.
                        if (Mathf.Abs(relationship.tempLike) > 0.01f / 2400f)
                        {
                            relationship.InfluenceTempLike(-Mathf.Sign(relationship.tempLike) * 0.01f / 2400f);
                        }
                        else
                        {
                            relationship.InfluenceTempLike(-relationship.tempLike);
                        }

                        if (relationship.tempFear > 0)
                        {
                            // tempFear shrinks by 5% of itself per update, so 1 becomes 0.95 and
                            // then 0.9025, only ever approaching zero.
                            relationship.InfluenceTempFear(-relationship.tempFear * 0.05f);
                        }
                    }
                }
            }
            // orig runs afterward for every creature, realized or not.
            orig(absCtr, time);
        }

        public static void StashItemsBroughtToDen(On.AbstractCreature.orig_OpportunityToEnterDen orig, AbstractCreature absCtr, WorldCoordinate den)
        {
            orig(absCtr, den);

            // Continues only for BubbleWeaver-family creatures whose template stows food in dens
            // and that are not already in one.
            if (absCtr == null || absCtr.creatureTemplate.TopAncestor().type != BWEnums.CreatureType.BubbleWeaver || !absCtr.creatureTemplate.stowFoodInDen || absCtr.InDen)
                return;
            for (int i = 0; i < absCtr.stuckObjects.Count; i++)
            {
                // Looks for this creature's grip on a non-creature object, so a carried item sends
                // it into the den but a held creature does not.
                if (absCtr.stuckObjects[i] is AbstractPhysicalObject.CreatureGripStick && absCtr.stuckObjects[i].A == absCtr
                    && absCtr.stuckObjects[i].B is not AbstractCreature)
                {
                    if (absCtr.abstractAI?.RealAI is WeaverAI weaverAI)
                    {
                        Plugin.logger.LogDebug($"{absCtr.creatureTemplate.name} returned {absCtr.stuckObjects[i].B.type.value} to home den at {den}!");
                        // The realized AI is set to Idle with its idle counter reset, so it does
                        // not carry its prior behavior past the den trip.
                        weaverAI.behavior = WeaverAI.Behavior.Idle;
                        weaverAI.idlePosCounter = 0;
                    }

                    absCtr.remainInDenCounter = 200;

                    absCtr.Room.MoveEntityToDen(absCtr);

                    // Only the first qualifying item triggers the move.
                    break;
                }
            }
        }

        public static void ForgetAboutItemsBroughtToDen(On.AbstractCreature.orig_IsEnteringDen orig, AbstractCreature absCtr, WorldCoordinate den)
        {
            // Without a WeaverAI that has an item tracker, orig runs alone and no gift memory is
            // touched.
            if (absCtr?.abstractAI?.RealAI is not WeaverAI weaverAI || weaverAI.itemTracker == null)
            {
                orig(absCtr, den);
                return;
            }

            for (int i = absCtr.stuckObjects.Count - 1; i >= 0; i--)
            {
                if (absCtr.stuckObjects[i] is AbstractPhysicalObject.CreatureGripStick && absCtr.stuckObjects[i].A == absCtr && absCtr.stuckObjects[i].B != null)
                {
                    // The cast requires the tracker to be an ImprovedItemTracker; any other
                    // tracker type would throw InvalidCastException here.
                    if (absCtr.stuckObjects[i].B is not AbstractCreature)
                        ((ImprovedItemTracker)weaverAI.itemTracker).ForgetItem(absCtr.stuckObjects[i].B);

                    // Absolutely mandatory that gifts for the player are forgotten!
                    if (weaverAI.FocusGift != null && absCtr.stuckObjects[i].B == weaverAI.FocusGift)
                        weaverAI.FocusGift = null;
                }
            }

            // Gift forgetting and despiteofing
            if (absCtr.state is WeaverState state)
            {
                // Walks the gifts backwards because matched entries are removed with RemoveAt,
                // which would shift later indices in a forward loop.
                for (int j = state.OfferedGifts.Count - 1; j >= 0; j--)
                {
                    WeaverState.GiftMemory memory = state.OfferedGifts[j];
                    for (int k = 0; k < absCtr.stuckObjects.Count; k++)
                    {
                        // A gift is settled when the weaver holds, by grip, an object whose ID
                        // equals the gift's ID.
                        if (absCtr.stuckObjects[k] is AbstractPhysicalObject.CreatureGripStick stick && stick.A == absCtr && stick.B.ID == memory.GiftID)
                        {
                            // A default GifterID means no creature gave the item, so no
                            // relationship is changed, but the memory is still removed.
                            if (memory.GifterID != default)
                            {
                                // This is purely for creature gifters as items dragged in one's den do not really have storage. Even Spearmasters only copy impressive spears made by real creatures from their den
                                Relationship gratitudeRel = state.socialMemory.GetOrInitiateRelationship(memory.GifterID);
                                gratitudeRel.InfluenceKnow(0.2f);
                                // A positive tempLike is banked into like. A negative one is
                                // flipped and halved, so -0.4 becomes 0.2.
                                if (gratitudeRel.tempLike > 0)
                                {
                                    gratitudeRel.InfluenceLike(gratitudeRel.tempLike);
                                    gratitudeRel.tempLike = 0;
                                }
                                else if (gratitudeRel.tempLike < 0)
                                {
                                    gratitudeRel.tempLike *= -0.5f;
                                }
                                if (gratitudeRel.tempFear < 0)
                                {
                                    // A negative tempFear first moves fear a fifth of the way
                                    // toward it, then moves tempFear by the new fear minus itself.
                                    // With fear 0 and tempFear -0.5, fear becomes -0.1; if both
                                    // influences add directly, tempFear also ends at -0.1.
                                    gratitudeRel.InfluenceFear((gratitudeRel.tempFear - gratitudeRel.fear) * 0.2f);
                                    gratitudeRel.InfluenceTempFear(gratitudeRel.fear - gratitudeRel.tempFear);
                                }
                                else if (gratitudeRel.tempFear > 0)
                                {
                                    // A positive tempFear is flipped and halved, so 0.4 becomes
                                    // -0.2.
                                    gratitudeRel.tempFear *= -0.5f;
                                }
                            }
                            state.OfferedGifts[j] = null;
                            state.OfferedGifts.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            // orig runs only after the held items have been matched against the tracker and the
            // gift memories.
            orig(absCtr, den);
        }

        public static void WeaverTags(On.AbstractCreature.orig_setCustomFlags orig, AbstractCreature absCtr)
        {
            // orig runs first so the base flags are in place before the weaver state adjusts its
            // Params.
            orig(absCtr);

            if (absCtr.state is not WeaverState state)
                return;

            if (state.Voided)
            {
                state.Params.Void();
            }

            if (state.Winterized)
            {
                // Winterized weavers get one extra unit of meat and hypothermia immunity.
                state.meatLeft += 1;
                state.Params.Winterize();
                if (!absCtr.HypothermiaImmune)
                    absCtr.HypothermiaImmune = true;
            }
        }

        public static void ImNotILHookingThisForEverySingleArmoredCreatureIMake(On.KingTusks.Tusk.orig_ShootUpdate orig, KingTusks.Tusk tusk, float speed)
        {
            // Covers the tusk's next step, from 20 ahead of the tip to 20 plus speed along
            // shootDir; terrain anywhere on it leaves everything to orig.
            Vector2 segment = tusk.chunkPoints[0, 0] + tusk.shootDir * 20f;
            Vector2 segment2 = tusk.chunkPoints[0, 0] + tusk.shootDir * (20f + speed);
            if (SharedPhysics.ExactTerrainRayTrace(tusk.room, segment, segment2).HasValue)
            {
                orig(tusk, speed);
                return;
            }
            Vector2 q = segment2;
            // Traces the same segment against body chunks, excluding the tusk's own vulture, to
            // find what the tusk would strike this step.
            SharedPhysics.CollisionResult collisionResult = SharedPhysics.TraceProjectileAgainstBodyChunks(tusk, tusk.room, segment, ref q, 5f, 1, tusk.vulture, false);
            // On a miss, each weaver in the room that can dodge and is at least its minimum dodge
            // distance from the vulture's head tries to dodge. orig then runs as usual.
            if (collisionResult.obj == null)
            {
                #region Eeps
                if (tusk.room != null && tusk.room.abstractRoom.creatures.Count > 0)
                {
                    for (int i = 0; i < tusk.room.abstractRoom.creatures.Count; i++)
                    {
                        if (tusk.room.abstractRoom.creatures[i]?.realizedCreature is Weaver weaver && weaver.CanDodge
                        && weaver.CanTraverseOverTile(new()/*Filler*/)
                        && !Custom.DistLess(weaver.Head.pos, tusk.vulture.Head().pos, weaver.Params.Dodge_MinDodgeDistance))
                            weaver.TryToDodgeWeapon(tusk.vulture, tusk.chunkPoints[0, 0], tusk.shootDir * speed);
                    }
                }
                orig(tusk, speed);
                #endregion
                return;
            }
            // An impact bubble is popped and shrunk to its minimum radius before orig resolves the
            // hit.
            if (collisionResult.obj is ImpactBubble impactBubble)
            {
                impactBubble.Pop(impactBubble.SizeFac, false);
                impactBubble.Bubble.rad = impactBubble.MinRadius;
            }
            else if (collisionResult.obj is Weaver weaver && weaver.Shield_FinalSize > 0)
            {
                // A shielded weaver loses its shield, and its stored bubble size drops to zero so
                // it must regrow from empty.
                weaver.PopBubbleShield(false, weaver.Shield_FinalSize);
                weaver.BWState.bubbleSize = 0;
            }
            orig(tusk, speed);
        }
    }
}
