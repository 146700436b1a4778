// Does the host's part for the tests, as example/ does: the mod loader starts the plug-in once,
// and each test gets a fresh one-room world to spawn into and run.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BubbleWeavers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BubbleWeavers.Tests
{
    public static class Host
    {
        public static readonly RainWorld RainWorld;
        public static readonly Plugin Plugin;
        public static readonly ModManager.Mod Mod = new ModManager.Mod { id = "norletra.bubbleweavers" };

        /// <summary>
        /// Runs once per test process, on first use of any Host member. Culture is set to invariant
        /// first. Both mods are listed as active before the plug-in is enabled and before the
        /// game's mod-init calls, so those steps already see them.
        /// </summary>
        static Host()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            ModManager.ActiveMods.Add(new ModManager.Mod { id = "moreslugcats" });
            ModManager.ActiveMods.Add(Mod);
            RainWorld = new RainWorld();
            Plugin = new Plugin();
            Plugin.OnEnable();
            RainWorld.OnModsInit();
            RainWorld.PostModsInit();
        }

        /// <summary>
        /// Has an empty body. Calling it only touches Host, which forces the static constructor to
        /// finish before a test builds anything.
        /// </summary>
        public static void Start() { }

        /// <summary>Walls, an open upper half and water in the lower half; a den in the left wall at the water.</summary>
        public static Room NewRoom(bool water = true)
        {
            Start();
            var game = new RainWorldGame(RainWorld);
            game.world = new World(game, "Test", 40 * 60 * 10);
            // Builds a 40-wide grid of 19 rows: a solid top row, 9 open rows, 8 lower rows (water
            // or open), and a solid bottom row.
            var rows = new List<string> { new string('#', 40) };
            for (int y = 0; y < 9; y++) rows.Add("#" + new string('.', 38) + "#");
            // Only the last of the 8 lower rows starts with 'D'. That puts the den at row index 17
            // (1 + 9 + 7) in the left wall.
            for (int y = 0; y < 8; y++) rows.Add((y == 7 ? "D" : "#") + new string(water ? '~' : '.', 38) + "#");
            rows.Add(new string('#', 40));
            AbstractRoom ar = game.world.AddRoom("TEST", rows.ToArray());
            ar.RealizeRoom(game.world, game);
            var tex = new Texture2D(32, 16);
            game.camerasList.Add(new RoomCamera(game, ar.realizedRoom, tex));
            return ar.realizedRoom;
        }

        public static AbstractCreature Spawn(Room room, CreatureTemplate.Type type, int x, int y)
        {
            var ac = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(type), null, new WorldCoordinate(room.abstractRoom.index, x, y, -1), room.game.GetNewID());
            // Slugcats are also added to the session's player list.
            if (type == CreatureTemplate.Type.Slugcat) room.game.session.Players.Add(ac);
            room.abstractRoom.AddEntity(ac);
            return ac;
        }

        /// <summary>
        /// Returns the creature realized when the entity was added. If none was realized, the cast
        /// yields null instead of throwing.
        /// </summary>
        public static T Spawn<T>(Room room, CreatureTemplate.Type type, int x, int y) where T : Creature => (T)Spawn(room, type, x, y).realizedCreature;

        public static AbstractPhysicalObject SpawnItem(Room room, AbstractPhysicalObject apo)
        {
            room.abstractRoom.AddEntity(apo);
            return apo;
        }

        public static AbstractPhysicalObject SpawnItem(Room room, AbstractPhysicalObject.AbstractObjectType type, int x, int y)
            => SpawnItem(room, new AbstractPhysicalObject(room.world, type, null, new WorldCoordinate(room.abstractRoom.index, x, y, -1), room.game.GetNewID()));

        /// <summary>Runs the game (and draws every graphics module) for the given ticks, calling back after each.</summary>
        public static void Run(Room room, int ticks, System.Action each = null)
        {
            var cam = room.game.cameras[0];
            // Registers the objects already in the room with the camera, using a snapshot array.
            // Objects added later during the run are not registered here.
            foreach (var po in room.updateList.OfType<PhysicalObject>().ToArray()) cam.NewObjectInRoom(po);
            for (int i = 0; i < ticks; i++)
            {
                room.game.Update();
                // Draws after every game update, so graphics modules run each tick before the
                // callback sees the state.
                cam.DrawUpdate(0.5f, 1f);
                each?.Invoke();
            }
        }
    }
}
