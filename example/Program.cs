// The start: does the host's part that the game and its mod loader do for the plug-in, in a
// one-room stand-in world, and prints what the plug-in's own code makes of it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BubbleWeavers;
using BubbleWeavers.Creatures;
using BubbleWeavers.Objects;
using UnityEngine;

// Runs the plug-in through the host's start-up order in one generated room and prints what its
// code yields. An optional leading tick count and a list of creature or item names come from the
// arguments. The mod's id is read from the modinfo.json beside the plug-in assembly and registered
// after More Slugcats, then the plug-in is enabled and the init hooks run. Each named thing is
// placed in the room, which is realized with a camera and updated tick by tick with periodic
// reports. Weaver and impact-bubble states are then saved and loaded back, and the mod is disabled
// and unloaded, printing the types and unlocks left after each step.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
// Both the default for new threads and the current thread are set, so the printed health,
// positions and the state strings saved and parsed below always use a dot as the decimal
// separator, whatever the machine's locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
// The first argument is a tick count only when it parses as an integer: "120 Slugcat" gives 120
// ticks, while "Slugcat" alone keeps 400.
int ticks = args.Length > 0 && int.TryParse(args[0], out int t) ? t : 400;
// The same test decides whether the first argument is dropped from the names or counts as a name
// itself.
string[] names = args.Length > 0 && int.TryParse(args[0], out _) ? args.Skip(1).ToArray() : args;

// The mod loader: the mod's description, More Slugcats beside it, then the plug-in.
string modFolder = Path.GetDirectoryName(typeof(Plugin).Assembly.Location);
string modinfo = File.ReadAllText(Path.Combine(modFolder, "modinfo.json"));
// Takes the first "id" string value found by the pattern; the path is the folder the plug-in
// assembly was loaded from.
var mod = new ModManager.Mod { id = Regex.Match(modinfo, "\"id\"\\s*:\\s*\"([^\"]+)\"").Groups[1].Value, path = modFolder };
ModManager.ActiveMods.Add(new ModManager.Mod { id = "moreslugcats" });
ModManager.ActiveMods.Add(mod);
var rainWorld = new RainWorld();
var plugin = new Plugin();
plugin.OnEnable();
rainWorld.OnModsInit();
// A second init call runs before PostModsInit; the type count printed next shows whether it
// registers anything twice.
rainWorld.OnModsInit();
rainWorld.PostModsInit();
Console.WriteLine(ModTypes());
Console.WriteLine("Unlocks: " + string.Join(", ", MultiplayerUnlocks.CreatureUnlockList.Select(u => u?.value ?? "(none)")));

// Lists only registered type names containing "Weaver" or "Bubble", while the count in brackets
// covers every type, so it also shows types that were removed.
string ModTypes() => "creature types of the mod: " + string.Join(", ", CreatureTemplate.Type.values.entries.Where(n => n.Contains("Weaver") || n.Contains("Bubble")))
    + $" ({CreatureTemplate.Type.values.Count} types in all)";

// One room: walls and floor, water in its lower part, a den in the left wall.
var game = new RainWorldGame(rainWorld);
game.world = new World(game, "Example", 40 * 60 * 10);
// The room is 72 tiles wide and 15 high: a solid top row, 5 rows of air, 8 rows of water and a
// solid bottom row.
var rows = new List<string> { new string('#', 72) };
for (int y = 0; y < 5; y++) rows.Add("#" + new string('.', 70) + "#");
// Only the last water row starts with D, which puts the den entrance in the left wall just above
// the floor.
for (int y = 0; y < 8; y++) rows.Add((y == 7 ? "D" : "#") + new string('~', 70) + "#");
rows.Add(new string('#', 72));
AbstractRoom abstractRoom = game.world.AddRoom("EXAMPLE_ROOM", rows.ToArray());

int spawnX = 6;
foreach (string name in names)
{
    // Everything is spawned at tile height 4, at x = 6, 20, 34 and so on, 14 tiles apart.
    var pos = new WorldCoordinate(abstractRoom.index, spawnX, 4, -1);
    AbstractCreature crit = AbstractCreature.FromWorldFileLine(game.world, name, pos, game.GetNewID());
    if (crit != null)
    {
        // Slugcats are also added to the session's players, which a creature alone would not be.
        if (crit.creatureTemplate.type == CreatureTemplate.Type.Slugcat) game.session.Players.Add(crit);
        abstractRoom.AddEntity(crit);
    }
    else if (AbstractPhysicalObject.AbstractObjectType.values.entries.Contains(name))
    {
        var type = new AbstractPhysicalObject.AbstractObjectType(name);
        // Bubble grass needs its own abstract subclass; every other item type uses the plain
        // abstract object.
        AbstractPhysicalObject item = type == AbstractPhysicalObject.AbstractObjectType.BubbleGrass
            ? new BubbleGrass.AbstractBubbleGrass(game.world, null, pos, game.GetNewID(), 1f, -1, -1, null)
            : new AbstractPhysicalObject(game.world, type, null, pos, game.GetNewID());
        abstractRoom.AddEntity(item);
    }
    else
    {
        Console.WriteLine($"Unknown creature or item: {name} (skipped)");
        // Skipping here also skips the step below, so an unknown name leaves no gap between
        // spawns.
        continue;
    }
    spawnX += 14;
}

abstractRoom.RealizeRoom(game.world, game);
var palette = new Texture2D(32, 16);
for (int x = 0; x < 32; x++) for (int y = 0; y < 16; y++) palette.SetPixel(x, y, new Color(x / 32f, y / 16f, 0.5f));
var camera = new RoomCamera(game, abstractRoom.realizedRoom, palette);
game.camerasList.Add(camera);
// Objects realized with the room existed before the camera, so each is passed to it by hand; the
// array copy keeps the loop stable if the list changes.
foreach (var obj in abstractRoom.realizedRoom.updateList.OfType<PhysicalObject>().ToArray()) camera.NewObjectInRoom(obj);

var bubblesSeen = new HashSet<AbstractCreature>();
for (int tick = 1; tick <= ticks; tick++)
{
    game.Update();
    camera.DrawUpdate(0.5f, 1f);
    // Bubbles are collected every tick, so those that have since left the room are still saved and
    // reloaded at the end.
    foreach (var b in abstractRoom.realizedRoom.updateList.OfType<ImpactBubble>()) bubblesSeen.Add(b.abstractCreature);
    if (tick % 100 == 0 || tick == ticks) Report(tick);
}

void Report(int tick)
{
    Console.WriteLine($"-- tick {tick}");
    Room room = abstractRoom.realizedRoom;
    foreach (var ac in abstractRoom.creatures.ToArray())
    {
        Creature c = ac.realizedCreature;
        if (c == null || c is ImpactBubble) continue;
        string health = ac.state is HealthState hs ? hs.health.ToString("0.00") : (ac.state.dead ? "dead" : "alive");
        string line = $"{ac.creatureTemplate.type,-16} at {c.mainBodyChunk.pos} health {health}";
        // Spawn flags add the winter, voided and meat details only for weavers spawned with flags.
        if (c is Weaver w) line += $" behaviour {w.AI?.behavior} shield {w.BWState.bubbleSize:0.000} bubbles to spit {w.bubbles_toSpit}"
            + (ac.spawnFlags.Count > 0 ? $" flags {string.Join(",", ac.spawnFlags)} (winter {w.BWState.Winterized}, voided {ac.IsVoided()}, meat {ac.state.meatLeft})" : "");
        Console.WriteLine(line);
    }
    foreach (var ac in abstractRoom.entitiesInDens.OfType<AbstractCreature>())
        Console.WriteLine($"{ac.creatureTemplate.type,-16} in its den, health {(ac.state is HealthState dh ? dh.health.ToString("0.00") : "-")}");
    var bubbles = room.updateList.OfType<ImpactBubble>().ToList();
    Console.WriteLine($"Impact Bubbles in the room: {bubbles.Count}" + string.Concat(bubbles.Select(b => $" [{b.Bubble.pos} rad {b.Bubble.rad:0.0}]")));
}

// Saved states, loaded back into fresh states.
foreach (var ac in abstractRoom.creatures.Concat(abstractRoom.entitiesInDens.OfType<AbstractCreature>()).Concat(bubblesSeen).Distinct().ToArray())
{
    if (!(ac.state is WeaverState) && !(ac.state is ImpactBubbleState)) continue;
    string saved = ac.state.ToString();
    // A fresh state is made by the type's own critob and filled from the saved string split at
    // every "<cB>", so both printed lines should match.
    CreatureState fresh = Fisobs.Creatures.Critob.ForType(ac.creatureTemplate.type).CreateState(ac);
    fresh.LoadFromString(Regex.Split(saved, "<cB>"));
    Console.WriteLine($"{ac.creatureTemplate.type} saved: {saved}");
    Console.WriteLine($"{ac.creatureTemplate.type} loaded: {fresh}");
}

rainWorld.OnModsDisabled(new[] { mod });
Console.WriteLine("After disabling: " + ModTypes());
Console.WriteLine("Unlocks: " + string.Join(", ", MultiplayerUnlocks.CreatureUnlockList.Select(u => u?.value ?? "(none)")));
// Unloading resources comes after disabling the mod; the unlock list is printed after each step to
// show what each one changed.
rainWorld.UnloadResources();
Console.WriteLine("After unloading: atlas BubbleWeavers_Legs loaded " + Futile.atlasManager.DoesContainAtlas("BubbleWeavers_Legs"));
Console.WriteLine("Unlocks: " + string.Join(", ", MultiplayerUnlocks.CreatureUnlockList.Select(u => u?.value ?? "(none)")));
