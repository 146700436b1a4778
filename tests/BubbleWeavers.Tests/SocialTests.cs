/*
 * Tests how a Bubble Weaver's social memory, gift memory, dodging and item trackers react to what
 * happens near it. Most tests use WeaverAndPlayer to get a seeded room with one weaver and one
 * slugcat on tile row 10. They run a few frames so the weaver can notice things. Then they raise
 * social events, noises or throws directly and check like, temporary like, gift memory and jump
 * flags right away. Reactions that are checked with no frame in between must happen inside the
 * call that raised them.
 */
using BubbleWeavers.Creatures;
using BubbleWeavers.Trackers;
using RWCustom;
using UnityEngine;
using Xunit;
using static BubbleWeavers.BWEnums;
using EventID = SocialEventRecognizer.EventID;
using ObjType = AbstractPhysicalObject.AbstractObjectType;

namespace BubbleWeavers.Tests
{
    public class SocialTests
    {
        /// <summary>
        /// Seeds before the room is built, so spawns and behaviour repeat for a given seed. By
        /// default the player stands 6 tiles right of the weaver.
        /// </summary>
        private static (Room room, Weaver weaver, Player player) WeaverAndPlayer(int seed, int playerX = 26, int weaverX = 20)
        {
            UnityEngine.Random.InitState(seed);
            var room = Host.NewRoom();
            var weaver = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, weaverX, 10);
            var player = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, playerX, 10);
            return (room, weaver, player);
        }

        [Fact]
        public void GiftHeldOutAndLetGoForTheWeaverRaisesLikeOnceAndBecomesItsFocus()
        {
            UnityEngine.Random.InitState(1);
            // This room is built with false, unlike the others, and both creatures stand on row 1
            // rather than row 10.
            var room = Host.NewRoom(false);
            var weaver = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 20, 1);
            var player = Host.Spawn<Player>(room, CreatureTemplate.Type.Slugcat, 24, 1);
            var egg = Host.SpawnItem(room, ObjType.NeedleEgg, 24, 1).realizedObject;
            var id = player.abstractCreature.ID;
            // Starting like at a known 0.5 lets the later check show that the gift raised it.
            weaver.SocialMemory.GetOrInitiateRelationship(id).like = 0.5f;
            // Holding the egg near the weaver for one frame is enough for the weaver to mark it as
            // meant for itself and raise temporary like.
            player.Grab(egg, 0, 0, Creature.Grasp.Shareability.CanNotShare, 0.5f, false, false);
            Host.Run(room, 1);
            Assert.True(weaver.BWState.GetGiftMemory(egg.abstractPhysicalObject.ID).forMe);
            Assert.True(weaver.SocialMemory.GetTempLike(id) > 0f);

            // The player lets go once the weaver comes for the egg, and the weaver takes it.
            Host.Run(room, 150, () => { if (player.grasps[0] != null && Custom.DistLess(weaver.Head.pos, egg.firstChunk.pos, 40f)) player.ReleaseGrasp(0); });
            Assert.Same(egg, weaver.Grip?.grabbed);
            Assert.Same(egg.abstractPhysicalObject, weaver.AI.FocusGift);
            float like = weaver.SocialMemory.GetLike(id);
            // The earlier temporary like has now raised like above its starting 0.5.
            Assert.True(like > 0.5f);
            // Judged once: the memory is cleared, and a second hand-over changes nothing.
            Assert.Null(weaver.BWState.GetGiftMemory(egg.abstractPhysicalObject.ID).forMe);
            room.socialEventRecognizer.SocialEvent(EventID.ItemTransaction, player, weaver, egg);
            // Exact equality: with the gift memory cleared, the repeated transaction must not move
            // like at all.
            Assert.Equal(like, weaver.SocialMemory.GetLike(id));
        }

        [Fact]
        public void WorthlessGiftIsForgottenOnAcceptance()
        {
            var (room, weaver, player) = WeaverAndPlayer(2);
            // A weaver has no use for a dead tentacle plant: it is worth nothing to it.
            var gift = Host.Spawn<Creature>(room, CreatureTemplate.Type.TentaclePlant, 23, 10);
            gift.Die();
            Host.Run(room, 5);
            // An intensity of 0 confirms that the weaver sees the dead plant as worthless before
            // it is handed over.
            Assert.Equal(0f, weaver.AI.ObjectRelationship(gift.abstractCreature).intensity);

            room.socialEventRecognizer.SocialEvent(EventID.ItemTransaction, player, weaver, gift);
            Assert.Empty(weaver.BWState.OfferedGifts);
            Assert.Null(weaver.BWState.GetGiftMemory(gift.abstractCreature.ID));
            // Checking the save string shows that no empty OfferedGifts key is written once the
            // list is empty.
            Assert.DoesNotContain("OfferedGifts", weaver.BWState.ToString());
            Assert.Equal(0f, weaver.SocialMemory.GetLike(player.abstractCreature.ID));
        }

        [Fact]
        public void WitnessedAttackOnKinLowersLikeAndOnAFearedCreatureRaisesIt()
        {
            // The player stands at x 33, beside the kin at 30, while the watching weaver is
            // farther off at x 5.
            var (room, weaver, player) = WeaverAndPlayer(3, 33, 5);
            var kin = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 30, 10);
            Host.Run(room, 5);
            var id = player.abstractCreature.ID;
            // Violence with the player's chunk as its source counts as the player hitting the kin.
            // The 0.1 damage leaves the kin alive.
            kin.Violence(player.mainBodyChunk, null, kin.mainBodyChunk, null, Creature.DamageType.Blunt, 0.1f, 0f);
            float like = weaver.SocialMemory.GetLike(id);
            Assert.True(like < 0f);
            // A blow of 5 kills the kin, and the kill must lower like below the level the first
            // blow left.
            kin.Violence(player.mainBodyChunk, null, kin.mainBodyChunk, null, Creature.DamageType.Blunt, 5f, 0f);
            Assert.True(kin.dead);
            Assert.True(weaver.SocialMemory.GetLike(id) < like);
            like = weaver.SocialMemory.GetLike(id);

            // Red lizard: the test treats this as the feared creature. The player attacking it
            // must raise like above the level left after the kin died.
            var lizard = Host.Spawn<Creature>(room, CreatureTemplate.Type.RedLizard, 24, 10);
            Host.Run(room, 5);
            lizard.Violence(player.mainBodyChunk, null, lizard.mainBodyChunk, null, Creature.DamageType.Blunt, 0.1f, 0f);
            Assert.True(weaver.SocialMemory.GetLike(id) > like);
        }

        [Fact]
        public void LoudUnseenNoiseMakesAWeaverDodge()
        {
            var (room, weaver, _) = WeaverAndPlayer(4);
            Host.Run(room, 5);
            // Confirms the weaver is not already mid-jump, so the later flag comes from the noise.
            Assert.False(weaver.jump_ing);
            // Beyond the wall: heard, not seen.
            var beyond = new Vector2(-200f, weaver.mainBodyChunk.pos.y);
            // Loudness 9000 with no source object. The dodge is checked with no frame run in
            // between.
            room.InGameNoise(new Noise.InGameNoise(beyond, 9000f, null, 1f));
            Assert.True(weaver.jump_ing && weaver.jump_dodging);
        }

        [Fact]
        public void ASeenOrQuietNoiseOrOneFromItsFoodBringsNoDodge()
        {
            var (room, weaver, _) = WeaverAndPlayer(5);
            var egg = Host.SpawnItem(room, ObjType.NeedleEgg, 23, 10).realizedObject;
            Host.Run(room, 5);
            // Confirms the egg is tracked as food, so the third noise below comes from the
            // weaver's food.
            Assert.Same(egg.abstractPhysicalObject, weaver.AI.itemFoodTracker.GetTrackedFood(0).representedItem);
            // Three noises that must each bring no dodge: a loud one 60 units away in plain view,
            // a quiet one of 3000 beyond the wall, and a loud one whose source is the egg.
            room.InGameNoise(new Noise.InGameNoise(weaver.mainBodyChunk.pos + new Vector2(60f, 0f), 9000f, null, 1f));
            room.InGameNoise(new Noise.InGameNoise(new Vector2(-200f, weaver.mainBodyChunk.pos.y), 3000f, null, 1f));
            room.InGameNoise(new Noise.InGameNoise(new Vector2(-200f, weaver.mainBodyChunk.pos.y), 9000f, egg, 1f));
            Assert.False(weaver.jump_ing);
        }

        [Fact]
        public void ThrownSpearMakesAWeaverDodgeUnlessTheThrowerIsTooClose()
        {
            var (room, weaver, player) = WeaverAndPlayer(6, 30);
            var spear = (Weapon)Host.SpawnItem(room, ObjType.Spear, 30, 11).realizedObject;
            Host.Run(room, 5);
            void ThrowFrom(float dist)
            {
                // Every player chunk is moved, not just the main one, so the whole body sits dist
                // units right of the weaver's head when the spear leaves it heading left.
                foreach (var c in player.bodyChunks) c.HardSetPosition(weaver.Head.pos + new Vector2(dist, 0f));
                spear.Thrown(player, player.mainBodyChunk.pos, new IntVector2(-1, 0), 1f);
            }
            // The close throw comes first: after a dodge jump_ing is already true, and a later
            // no-dodge check would fail.
            ThrowFrom(40f);
            Assert.False(weaver.jump_ing);
            ThrowFrom(200f);
            Assert.True(weaver.jump_ing && weaver.jump_dodging);
        }

        [Fact]
        public void FoodItemIsTrackedOnceTheMostAttractiveChosenAndAForgottenOneDropped()
        {
            // The player is put at x 38, out of the way. The slime mold lies 3 tiles from the
            // weaver and the needle egg 6.
            var (room, weaver, _) = WeaverAndPlayer(7, 38);
            var mold = Host.SpawnItem(room, ObjType.SlimeMold, 23, 10);
            var egg = Host.SpawnItem(room, ObjType.NeedleEgg, 26, 10);
            Host.Run(room, 20);
            var food = weaver.AI.itemFoodTracker;
            Assert.Equal(2, food.TotalTrackedFood);
            // The farther egg is worth more than the nearer slime mold.
            Assert.Same(egg, food.MostAttractiveItem.representedItem);

            var itemTracker = (ImprovedItemTracker)weaver.AI.itemTracker;
            var rep = food.MostAttractiveItem;
            // Forgetting the item only marks its representation for deletion next frame. Re-adding
            // it before that frame must not keep it alive.
            itemTracker.ForgetItem(egg);
            Assert.True(rep.deleteMeNextFrame);
            food.AddFood(rep);
            Host.Run(room, 1);
            // After one frame the re-added representation is gone from the food list, and the
            // slime mold takes over as most attractive.
            Assert.DoesNotContain(food.food, f => f.itemRep == rep);
            Assert.Same(mold, food.MostAttractiveItem.representedItem);
        }

        [Fact]
        public void ItemThreatTrackerFleesFromAThreatItemAndLetsItGoOnceItIsFood()
        {
            var (room, weaver, _) = WeaverAndPlayer(8, 38);
            var threats = weaver.AI.itemThreatTracker;
            Assert.Equal(0f, threats.ThreatOfTile(weaver.abstractCreature.pos));
            // An unused spore plant 4 tiles right of the weaver, which the threat tracker must
            // pick up within 10 frames.
            var plant = new SporePlant.AbstractSporePlant(room.world, null, new WorldCoordinate(room.abstractRoom.index, 24, 10, -1), room.game.GetNewID(), -1, -1, null, false, false);
            Host.SpawnItem(room, plant);
            Host.Run(room, 10);
            Assert.Same(plant, threats.mostThreateningItem?.representedItem);
            var at = room.GetWorldCoordinate(weaver.mainBodyChunk.pos);
            Assert.True(threats.ThreatOfTile(at) > 0f);
            // A flee target from the weaver's tile, with the arguments as written. It must be
            // reachable and back-reachable, farther from the plant, and lower in threat than the
            // starting tile.
            var to = threats.FleeTo(at, 50, 10, false, false);
            Assert.True(weaver.AI.pathFinder.CoordinateReachableAndGetbackable(to));
            Assert.True(to.Tile.FloatDist(plant.pos.Tile) > at.Tile.FloatDist(plant.pos.Tile));
            Assert.True(threats.ThreatOfTile(to) < threats.ThreatOfTile(at));

            // A spent spore plant is food: the threat tracker lets it go and the food tracker takes it.
            plant.used = true;
            Host.Run(room, 2);
            Assert.Null(threats.mostThreateningItem);
            Assert.Equal(0f, threats.ThreatOfTile(at));
            Assert.Same(plant, weaver.AI.itemFoodTracker.MostAttractiveItem?.representedItem);
        }

        [Fact]
        public void GiftMeantForItHandedToAnotherWeaverCountsAsTheft()
        {
            // Weaver at x 10, player at 24, and the other weaver at 30. The egg starts at 22,
            // between the player and the first weaver.
            var (room, weaver, player) = WeaverAndPlayer(9, 24, 10);
            var other = Host.Spawn<Weaver>(room, CreatureType.BubbleWeaver, 30, 10);
            var egg = Host.SpawnItem(room, ObjType.NeedleEgg, 22, 10).realizedObject;
            Host.Run(room, 5);
            // The offering to the first weaver records the egg as meant for it. The temporary like
            // read next is the baseline.
            room.socialEventRecognizer.SocialEvent(EventID.ItemOffering, player, weaver, egg);
            float tempLike = weaver.SocialMemory.GetTempLike(player.abstractCreature.ID);
            // The same egg going to the other weaver is what the asserts below read as theft. The
            // receiver is disliked and the giver's temporary like falls.
            room.socialEventRecognizer.SocialEvent(EventID.ItemTransaction, player, other, egg);
            Assert.True(weaver.SocialMemory.GetLike(other.abstractCreature.ID) < 0f);
            Assert.True(weaver.SocialMemory.GetTempLike(player.abstractCreature.ID) < tempLike);
            Assert.Null(weaver.BWState.GetGiftMemory(egg.abstractPhysicalObject.ID).forMe);
        }
    }
}
