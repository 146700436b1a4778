/*
 * Tests mod startup and shutdown through Host. Starting must load the three atlases, apply hooks
 * only once, and register the Bubble Weaver, Sapphiric Weaver and Impact Bubble templates with
 * their relationships. Sandbox unlocks must sit just before Miros Bird. Disabling and unloading
 * must undo their own parts. Tests that tear something down put it back in a finally block, so a
 * failed assertion still leaves the started host as later tests expect.
 */
using System.Collections.Generic;
using System.Linq;
using Fisobs.Creatures;
using Xunit;
using static BubbleWeavers.BWEnums;

namespace BubbleWeavers.Tests
{
    public class StartupTests
    {
        [Fact]
        public void StartLoadsAtlasesAppliesHooksAndRegistersTheThreeCreatures()
        {
            Host.Start();
            Assert.True(Host.Plugin.IsInit);
            foreach (string atlas in new[] { "BubbleWeavers_Kill_Icons", "BubbleWeavers_Frills", "BubbleWeavers_Legs" })
                Assert.True(Futile.atlasManager.DoesContainAtlas(atlas));
            // One element from the leg atlas is checked by name, to show the atlas contents are
            // reachable and not just the atlas name.
            Assert.True(Futile.atlasManager.DoesContainElementWithName("BubbleWeaverLeg3B"));

            var bw = StaticWorld.GetCreatureTemplate(CreatureType.BubbleWeaver);
            var sw = StaticWorld.GetCreatureTemplate(CreatureType.SapphiricWeaver);
            var bubble = StaticWorld.GetCreatureTemplate(CreatureType.ImpactBubble);
            Assert.Equal("Bubble Weaver", bw.name);
            // The Sapphiric Weaver's template has the Bubble Weaver's as its ancestor.
            Assert.Same(bw, sw.ancestor);
            Assert.False(bubble.AI);
            Assert.Equal(CreatureTemplate.Relationship.Type.Eats, bw.CreatureRelationship(CreatureTemplate.Type.Slugcat).type);
            Assert.Equal(CreatureTemplate.Relationship.Type.Ignores, bubble.CreatureRelationship(CreatureType.BubbleWeaver).type);
            // What is set for lizards as a group reaches each lizard.
            Assert.Equal(CreatureTemplate.Relationship.Type.Uncomfortable, bw.CreatureRelationship(CreatureTemplate.Type.GreenLizard).type);
            // Checked the other way round: the red lizard's own template must hold an Eats
            // relationship toward the weaver.
            Assert.Equal(CreatureTemplate.Relationship.Type.Eats, StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.RedLizard).CreatureRelationship(bw).type);
            // The world-file name is matched in lower case.
            Assert.Equal(CreatureType.BubbleWeaver, Critob.TypeForWorldFileName("bubbleweaver"));

            // A second init applies no hook again: one abstract tick takes one step off a weaver's temporary dislike.
            Host.RainWorld.OnModsInit();
            var (room, _, rel) = HookTests.AbstractWeaver(-0.5f);
            Host.Run(room, 1);
            // A hook applied twice would take two steps, giving -0.5 + 0.02/2400. The 7-digit
            // comparison tells that apart from one step of about 0.0000042.
            Assert.Equal(-0.5f + 0.01f / 2400f, rel.tempLike, 7);
        }

        [Fact]
        public void UnlocksAreOrderedBeforeMirosBirdAfterAllModsInit()
        {
            Host.Start();
            var list = MultiplayerUnlocks.CreatureUnlockList;
            int miros = list.IndexOf(MultiplayerUnlocks.SandboxUnlockID.MirosBird);
            // The Bubble Weaver unlock must sit two places before Miros Bird, with the Sapphiric
            // Weaver directly between them.
            Assert.Equal(SandboxUnlocks.BubbleWeaver, list[miros - 2]);
            Assert.Equal(SandboxUnlocks.SapphiricWeaver, list[miros - 1]);
        }

        [Fact]
        public void OrganizeUnlocksDoesNothingUnlessBothAreListed()
        {
            Host.Start();
            var list = MultiplayerUnlocks.CreatureUnlockList;
            var before = list.ToList();
            // The first ID is not in the unlock list, so the whole list must come out unchanged,
            // order included.
            Host.Plugin.OrganizeUnlocks(new MultiplayerUnlocks.SandboxUnlockID("NotListed"), SandboxUnlocks.BubbleWeaver);
            Assert.Equal(before, list);
        }

        [Fact]
        public void DisablingUnregistersTheEnumsOnlyWhenThisModIsAmongTheDisabled()
        {
            Host.Start();
            // Disabling only another mod must leave every registered enum in place.
            Host.RainWorld.OnModsDisabled(new[] { new ModManager.Mod { id = "someone.else" } });
            Assert.NotNull(CreatureType.BubbleWeaver);
            Assert.Contains("BubbleWeaver", CreatureTemplate.Type.values.entries);

            // Snapshots every public static field of the three enum holders, and the entry lists
            // of the three extensible enums, so the finally block can restore them after
            // unregistering.
            var saved = new List<(System.Reflection.FieldInfo, object)>();
            var entries = new List<(ExtEnumType, List<string>)>();
            foreach (var holder in new[] { typeof(CreatureType), typeof(SandboxUnlocks), typeof(Communities) })
                foreach (var f in holder.GetFields())
                    saved.Add((f, f.GetValue(null)));
            foreach (var values in new[] { CreatureTemplate.Type.values, MultiplayerUnlocks.SandboxUnlockID.values, CreatureCommunities.CommunityID.values })
                entries.Add((values, values.entries.ToList()));
            try
            {
                // This time the mod's own entry is among the disabled ones, which is what triggers
                // unregistering.
                Host.RainWorld.OnModsDisabled(new[] { new ModManager.Mod { id = "someone.else" }, Host.Mod });
                Assert.Null(CreatureType.BubbleWeaver);
                Assert.Null(SandboxUnlocks.SapphiricWeaver);
                Assert.Null(Communities.BubbleWeavers);
                Assert.DoesNotContain("ImpactBubble", CreatureTemplate.Type.values.entries);
                Assert.DoesNotContain("BubbleWeavers", CreatureCommunities.CommunityID.values.entries);
                // A second time finds nothing left to unregister.
                BWEnums.Unregister();
            }
            finally
            {
                // Restores the static fields, then refills each entry list in place rather than
                // replacing it, and puts the mod back in ModManager.ActiveMods.
                foreach (var (f, v) in saved) f.SetValue(null, v);
                foreach (var (values, list) in entries) { values.entries.Clear(); values.entries.AddRange(list); }
                ModManager.ActiveMods.Add(Host.Mod);
            }
        }

        [Fact]
        public void UnloadingResourcesUnloadsTheThreeAtlases()
        {
            Host.Start();
            try
            {
                Host.RainWorld.UnloadResources();
                Assert.False(Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Frills"));
                Assert.False(Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Kill_Icons"));
                Assert.False(Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Legs"));
                // A frame name from the frills atlas must be gone too, not just the atlas itself.
                Assert.False(Futile.atlasManager.DoesContainElementWithName("BubbleWeaverFrill"));
                // Unloading again with nothing loaded is fine.
                Host.RainWorld.UnloadResources();
            }
            finally
            {
                // Reloads the three atlases from the atlases folder so later tests still find
                // them.
                foreach (string atlas in new[] { "BubbleWeavers_Kill_Icons", "BubbleWeavers_Frills", "BubbleWeavers_Legs" })
                    Futile.atlasManager.LoadAtlas("atlases/" + atlas);
            }
        }
    }
}
