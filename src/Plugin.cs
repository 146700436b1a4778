/*
 * Hooks four RainWorld lifecycle events to set up and tear down the Bubble Weavers content. On mod
 * init it loads three sprite atlases, applies the mod's hooks and registers three Fisobs entries,
 * once per plugin instance. After all mods init, it moves the two weaver sandbox unlocks in front
 * of MirosBird. When mods are disabled it unregisters the mod's enums if this mod is among them,
 * and on resource unload it releases whichever of the three atlases are loaded.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using BubbleWeavers.Fisobs;
using Fisobs.Core;
namespace BubbleWeavers
{
    [BepInPlugin(MOD_ID, "Bubble Weavers", "1.3")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// IsInit makes the body of InitiateBubbleWeavers run once per plugin instance, so later
        /// OnModsInit calls only run the original method.
        /// </summary>
        private const string MOD_ID = "norletra.bubbleweavers"; public bool IsInit;

        /// <summary>
        /// Static so other classes can log through it; it is set in OnEnable and set back to null
        /// in OnDisable.
        /// </summary>
        public static ManualLogSource logger;
        public void OnEnable()
        {
            logger = base.Logger;
            On.RainWorld.OnModsInit += InitiateBubbleWeavers;
            On.RainWorld.PostModsInit += ReorderUnlocks;
            On.RainWorld.OnModsDisabled += DisableCheck;
            On.RainWorld.UnloadResources += UnloadSprites;
        }
        public void OnDisable()
        {
            logger = null;
        }
        public void InitiateBubbleWeavers(On.RainWorld.orig_OnModsInit orig, RainWorld rw)
        {
            // The game's own initialization runs first, then the mod's atlases and content are
            // added.
            orig.Invoke(rw);
            // The flag is set before the try, so a failed init is not attempted again on a later
            // call.
            if(IsInit) return; IsInit = true;
            try
            {
                Futile.atlasManager.LoadAtlas("atlases/BubbleWeavers_Kill_Icons");
                Futile.atlasManager.LoadAtlas("atlases/BubbleWeavers_Frills");
                Futile.atlasManager.LoadAtlas("atlases/BubbleWeavers_Legs");
                Hooks.Apply();
                Content.Register(new BubbleWeaverCritob());
                Content.Register(new SapphiricWeaverCritob());
                Content.Register(new ImpactBubbleCritob());
                logger.LogDebug("Bubble Weavers are on!");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
                UnityEngine.Debug.LogException(e);
                // After logging through Unity, the exception is rethrown so it still reaches the
                // caller.
                throw;
            }
        }
        public void ReorderUnlocks(On.RainWorld.orig_PostModsInit orig, RainWorld rw)
        {
            orig.Invoke(rw);
            // Each call puts the unlock directly before MirosBird, so the second call leaves
            // SapphiricWeaver between BubbleWeaver and MirosBird, as in [BubbleWeaver,
            // SapphiricWeaver, MirosBird].
            OrganizeUnlocks(MultiplayerUnlocks.SandboxUnlockID.MirosBird, BWEnums.SandboxUnlocks.BubbleWeaver);
            OrganizeUnlocks(MultiplayerUnlocks.SandboxUnlockID.MirosBird, BWEnums.SandboxUnlocks.SapphiricWeaver);
        }
        public void DisableCheck(On.RainWorld.orig_OnModsDisabled orig, RainWorld rw, ModManager.Mod[] newlyDisabledMods)
        {
            orig.Invoke(rw, newlyDisabledMods);
            // Only the first entry whose id matches MOD_ID triggers the unregister, after which
            // the loop stops.
            for (int i = 0; i < newlyDisabledMods.Length; i++)
            {
                if (newlyDisabledMods[i].id == MOD_ID)
                {
                    BWEnums.Unregister();
                    break;
                }
            }
        }
        public void UnloadSprites(On.RainWorld.orig_UnloadResources orig, RainWorld rw)
        {
            orig.Invoke(rw);
            // Atlases are looked up by bare name here, without the "atlases/" folder prefix used
            // when loading, and each is unloaded only if present.
            if (Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Kill_Icons"))
            {
                Futile.atlasManager.UnloadAtlas("BubbleWeavers_Kill_Icons");
            }
            if (Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Frills"))
            {
                Futile.atlasManager.UnloadAtlas("BubbleWeavers_Frills");
            }
            if (Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Legs"))
            {
                Futile.atlasManager.UnloadAtlas("BubbleWeavers_Legs");
            }
        }
        public void OrganizeUnlocks(MultiplayerUnlocks.SandboxUnlockID moveToBeforeThis, MultiplayerUnlocks.SandboxUnlockID unlockToMove)
        {
            // If either ID is missing from the list, the order stays unchanged.
            if (MultiplayerUnlocks.CreatureUnlockList.Contains(unlockToMove) && MultiplayerUnlocks.CreatureUnlockList.Contains(moveToBeforeThis))
            {
                MultiplayerUnlocks.CreatureUnlockList.Remove(unlockToMove);
                // IndexOf runs after Remove, so the index belongs to the shortened list. With [A,
                // Miros, B], moving B gives [A, B, Miros].
                MultiplayerUnlocks.CreatureUnlockList.Insert(MultiplayerUnlocks.CreatureUnlockList.IndexOf(moveToBeforeThis), unlockToMove);
            }
        }
    }
}
