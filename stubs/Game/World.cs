// Stand-in for the game itself: RainWorld (mod init and unload, each running its hook chain),
// the game session, the world with its abstract rooms and dens, and Room built from a tile grid
// (solid tiles, floors, water level, shortcuts and dens) with its objects in collision layers,
// noises, social events and sounds (recorded, not played). SharedPhysics traces rays and
// projectiles against those tiles and chunks.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using RWCustom;
using UnityEngine;

public class RainWorld
{
    public static Color SaturatedGold = new Color(1f, 0.8f, 0.3f);
    public Dictionary<string, FShader> Shaders = new Dictionary<string, FShader>();

    public RainWorld()
    {
        // The game's own extensible enum values are all registered before any mod's.
        foreach (var t in typeof(RainWorld).Assembly.GetTypes())
            if (System.Array.Exists(t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly), f => typeof(ExtEnumBase).IsAssignableFrom(f.FieldType)))
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
        foreach (string name in new[] { "Basic", "WaterNut", "JaggedSquare", "GravityDisruptor", "LightSource", "FlatLight", "Hologram" })
            Shaders[name] = new FShader(name);
        StaticWorld.InitStaticWorld();
    }

    public void OnModsInit() => On.RainWorld.InvokeOnModsInit(this, self => { });
    public void PostModsInit() => On.RainWorld.InvokePostModsInit(this, self => StaticWorld.InitStaticWorld());
    public void OnModsDisabled(ModManager.Mod[] newlyDisabledMods) => On.RainWorld.InvokeOnModsDisabled(this, newlyDisabledMods, (self, mods) =>
    {
        foreach (var m in mods) ModManager.ActiveMods.RemoveAll(a => a.id == m.id);
    });
    public void UnloadResources() => On.RainWorld.InvokeUnloadResources(this, self => { });
}

public class GameSession
{
    public List<AbstractCreature> Players = new List<AbstractCreature>();
    public CreatureCommunities creatureCommunities = new CreatureCommunities();
    /// <summary>
    /// The game argument is ignored and not stored here, while the game's session keeps a reference
    /// to its game.
    /// </summary>
    public GameSession(RainWorldGame game) { }
}

public class RainWorldGame
{
    public RainWorld rainWorld;
    public World world;
    public GameSession session;
    public List<RoomCamera> camerasList = new List<RoomCamera>();
    public RoomCamera[] cameras => camerasList.ToArray();
    public bool devToolsActive;
    private int nextID = 1000;

    public RainWorldGame(RainWorld rainWorld)
    {
        this.rainWorld = rainWorld;
        session = new GameSession(this);
    }

    public EntityID GetNewID() => new EntityID(-1, nextID++);

    /// <summary>Whether the creature gets its full AI this tick: here, while its room is on camera.</summary>
    public static bool RequestHeavyAi(Creature crit) => crit.room != null && crit.room.BeingViewed;

    /// <summary>One tick: every abstract creature updates, then every realized room.</summary>
    public void Update()
    {
        world.rainCycle.Update();
        foreach (var ar in world.abstractRooms)
        {
            foreach (var c in ar.creatures.ToArray()) c.Update(1);
            foreach (var c in ar.entitiesInDens.ToArray()) c.Update(1);
            ar.realizedRoom?.Update();
        }
    }
}

public class World
{
    public RainWorldGame game;
    public AbstractRoom[] abstractRooms = new AbstractRoom[0];
    public int firstRoomIndex, RegionNumber;
    public bool singleRoomWorld = true;
    public RainCycle rainCycle;
    public World(RainWorldGame game, string name, int cycleLength) { this.game = game; rainCycle = new RainCycle(this, cycleLength); }
    public int NumberOfRooms => abstractRooms.Length;
    public AbstractRoom GetAbstractRoom(int room)
    {
        int i = room - firstRoomIndex;
        return i >= 0 && i < abstractRooms.Length ? abstractRooms[i] : null;
    }
    public AbstractRoom AddRoom(string roomName, string[] tiles)
    {
        var ar = new AbstractRoom(roomName, tiles, this, firstRoomIndex + abstractRooms.Length);
        var list = new List<AbstractRoom>(abstractRooms) { ar };
        abstractRooms = list.ToArray();
        return ar;
    }
}

/// <summary>The cycle's timer: it counts up each tick, and the rain comes when it reaches the cycle's length.</summary>
public class RainCycle
{
    public int timer, cycleLength;
    public RainCycle(World world, int cycleLength) { this.cycleLength = cycleLength; }
    public int TimeUntilRain => cycleLength - timer;
    public void Update() => timer++;
}

public class AbstractRoom
{
    public int index;
    public string[] tiles;
    public Room realizedRoom;
    public List<AbstractCreature> creatures = new List<AbstractCreature>();
    public List<AbstractWorldEntity> entities = new List<AbstractWorldEntity>();
    public List<AbstractWorldEntity> entitiesInDens = new List<AbstractWorldEntity>();

    public AbstractRoom(string name, string[] tiles, World world, int index) { this.tiles = tiles; this.index = index; }

    public void AddEntity(AbstractWorldEntity ent)
    {
        ent.pos.room = index;
        if (ent is AbstractCreature c && !creatures.Contains(c)) creatures.Add(c);
        if (!entities.Contains(ent)) entities.Add(ent);
        if (realizedRoom != null && ent is AbstractPhysicalObject apo) apo.RealizeInRoom();
    }

    public void RealizeRoom(World world, RainWorldGame game)
    {
        if (realizedRoom != null) return;
        realizedRoom = new Room(game, world, this);
        foreach (var e in entities.ToArray()) if (e is AbstractPhysicalObject apo) apo.RealizeInRoom();
    }

    /// <summary>The entity leaves the room for its den; a realized creature is taken out of the room.</summary>
    public void MoveEntityToDen(AbstractWorldEntity ent)
    {
        if (ent is AbstractCreature c)
        {
            c.IsEnteringDen(c.pos);
            creatures.Remove(c);
            if (c.realizedCreature != null) { c.realizedCreature.RemoveFromRoom(); c.realizedCreature = null; c.abstractAI?.RealAIDestroyed(); }
        }
        else if (ent is AbstractPhysicalObject apo && apo.realizedObject != null) { apo.realizedObject.RemoveFromRoom(); apo.realizedObject = null; }
        entities.Remove(ent);
        if (!entitiesInDens.Contains(ent)) entitiesInDens.Add(ent);
        ent.InDen = true;
    }
}

public class ShortcutData
{
    public enum Type { CreatureHole, NPCTransportation, DeadEnd }
    public Type shortCutType;
    public IntVector2 StartTile;
    /// <summary>
    /// The destination tile is dropped here, while the game's shortcut data also keeps its
    /// destination tile.
    /// </summary>
    public ShortcutData(Type type, IntVector2 start, IntVector2 dest) { shortCutType = type; StartTile = start; }
}

public class RoomRain
{
    public class DangerType : ExtEnum<DangerType>
    {
        public DangerType(string value, bool register = false) : base(value, register) { }
        public static readonly DangerType Rain = new DangerType("Rain", true);
    }
}

public class RoomSettings
{
    public RoomRain.DangerType DangerType = RoomRain.DangerType.Rain;
}

public class Water
{
    public float fWaterLevel, viscosity;
    public bool WaterIsLethal;
    public List<Vector2> explosions = new List<Vector2>();
    public Water(Room room, float level) { fWaterLevel = level; }
    public void Explosion(Vector2 pos, float rad, float frc) => explosions.Add(pos);
}

public class SoundID : ExtEnum<SoundID>
{
    public SoundID(string value, bool register = false) : base(value, register) { }
    public static readonly SoundID Big_Spider_Death_Rustle = new SoundID("Big_Spider_Death_Rustle", true);
    public static readonly SoundID Big_Spider_Grab_Creature = new SoundID("Big_Spider_Grab_Creature", true);
    public static readonly SoundID Big_Spider_Jump_Warning_Rustle = new SoundID("Big_Spider_Jump_Warning_Rustle", true);
    public static readonly SoundID Big_Spider_Slash_Creature = new SoundID("Big_Spider_Slash_Creature", true);
    public static readonly SoundID Big_Spider_Take_Damage = new SoundID("Big_Spider_Take_Damage", true);
    public static readonly SoundID Coral_Circuit_Break = new SoundID("Coral_Circuit_Break", true);
    public static readonly SoundID Drop_Bug_Jump = new SoundID("Drop_Bug_Jump", true);
    public static readonly SoundID Firecracker_Bang = new SoundID("Firecracker_Bang", true);
    public static readonly SoundID Firecracker_Burn = new SoundID("Firecracker_Burn", true);
    public static readonly SoundID Swollen_Water_Nut_Terrain_Impact = new SoundID("Swollen_Water_Nut_Terrain_Impact", true);
    public static readonly SoundID Water_Nut_Swell = new SoundID("Water_Nut_Swell", true);
}

public class ChunkSoundEmitter : UpdatableAndDeletable
{
    public SoundID sound;
    public float volume;
    public ChunkSoundEmitter(SoundID sound, BodyChunk chunk, float volume, float pitch) { this.sound = sound; this.volume = volume; }
}

public class Room
{
    public class Tile
    {
        public enum TerrainType { Air, Solid, Floor, ShortcutEntrance }
        public TerrainType Terrain;
        public bool verticalBeam, horizontalBeam, wallbehind, wormGrass;
        /// <summary>
        /// The x and y arguments are not stored here, unlike the game's tile, which keeps its own
        /// coordinates.
        /// </summary>
        public Tile(int x, int y, TerrainType terrain) { Terrain = terrain; }
        public bool Solid => Terrain == TerrainType.Solid;
        public bool AnyBeam => verticalBeam || horizontalBeam;
    }

    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public Tile[,] Tiles;
    public List<PhysicalObject>[] physicalObjects;
    public List<UpdatableAndDeletable> updateList = new List<UpdatableAndDeletable>();
    public ShortcutData[] shortcuts;
    public Water waterObject;
    public bool waterInverted;
    public AImap aimap;
    public RoomSettings roomSettings = new RoomSettings();
    public SocialEventRecognizer socialEventRecognizer;
    public List<ChunkSoundEmitter> playedSounds = new List<ChunkSoundEmitter>();
    public List<Noise.InGameNoise> noises = new List<Noise.InGameNoise>();
    private bool evenUpdate;

    /// <summary>
    /// Reads the abstract room's tile rows, top row first: '#' solid, '-' floor, '~' water
    /// (the water level is the top of the highest '~' row), 'D' a den, 'S' a creature shortcut, anything else air.
    /// </summary>
    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        this.game = game; this.world = world; this.abstractRoom = abstractRoom;
        string[] rows = abstractRoom.tiles;
        int h = rows.Length, w = 0;
        foreach (var r in rows) w = Mathf.Max(w, r.Length);
        Tiles = new Tile[w, h];
        var sc = new List<ShortcutData>();
        int waterTop = -1;
        for (int y = 0; y < h; y++)
        {
            string row = rows[h - 1 - y];
            for (int x = 0; x < w; x++)
            {
                char ch = x < row.Length ? row[x] : '.';
                var terrain = ch == '#' ? Tile.TerrainType.Solid : ch == '-' ? Tile.TerrainType.Floor : (ch == 'D' || ch == 'S') ? Tile.TerrainType.ShortcutEntrance : Tile.TerrainType.Air;
                Tiles[x, y] = new Tile(x, y, terrain);
                if (ch == '~') waterTop = Mathf.Max(waterTop, y);
                if (ch == 'D') sc.Add(new ShortcutData(ShortcutData.Type.CreatureHole, new IntVector2(x, y), new IntVector2(x, y)));
                if (ch == 'S') sc.Add(new ShortcutData(ShortcutData.Type.NPCTransportation, new IntVector2(x, y), new IntVector2(x, y)));
            }
        }
        shortcuts = sc.ToArray();
        if (waterTop > -1) waterObject = new Water(this, (waterTop + 1) * 20f);
        physicalObjects = new List<PhysicalObject>[3];
        for (int i = 0; i < physicalObjects.Length; i++) physicalObjects[i] = new List<PhysicalObject>();
        socialEventRecognizer = new SocialEventRecognizer(this);
        aimap = new AImap(this);
    }

    public int TileWidth => Tiles.GetLength(0);
    public int TileHeight => Tiles.GetLength(1);
    public float PixelWidth => TileWidth * 20f;
    public bool BeingViewed => game.camerasList.Exists(c => c.room == this);

    public Vector2 MiddleOfTile(int x, int y) => new Vector2(x * 20f + 10f, y * 20f + 10f);
    public Vector2 MiddleOfTile(IntVector2 t) => MiddleOfTile(t.x, t.y);
    public Vector2 MiddleOfTile(WorldCoordinate c) => MiddleOfTile(c.x, c.y);
    public IntVector2 GetTilePosition(Vector2 pos) => new IntVector2(Mathf.FloorToInt(pos.x / 20f), Mathf.FloorToInt(pos.y / 20f));
    public WorldCoordinate GetWorldCoordinate(Vector2 pos) => GetWorldCoordinate(GetTilePosition(pos));
    public WorldCoordinate GetWorldCoordinate(IntVector2 t) => new WorldCoordinate(abstractRoom.index, t.x, t.y, -1);
    public bool IsPositionInsideBoundries(IntVector2 t) => t.x >= 0 && t.y >= 0 && t.x < TileWidth && t.y < TileHeight;

    /// <summary>Outside the grid counts as solid wall.</summary>
    public Tile GetTile(int x, int y) => x >= 0 && y >= 0 && x < TileWidth && y < TileHeight ? Tiles[x, y] : new Tile(x, y, Tile.TerrainType.Solid);
    public Tile GetTile(IntVector2 t) => GetTile(t.x, t.y);
    public Tile GetTile(Vector2 pos) => GetTile(GetTilePosition(pos));
    public Tile GetTile(WorldCoordinate c) => GetTile(c.x, c.y);

    /// <summary>
    /// The same flat level is returned for every horizontal position, while the game's water level
    /// varies along the surface with its waves.
    /// </summary>
    public float FloatWaterLevel(float horizontalPos) => waterObject == null ? float.MinValue : waterObject.fWaterLevel;
    public bool PointSubmerged(Vector2 pos) => waterObject != null && (waterInverted ? pos.y > waterObject.fWaterLevel : pos.y < waterObject.fWaterLevel);
    /// <summary>The darkness of the palette of the camera showing the room, 0 while none does.</summary>
    public float Darkness(Vector2 pos) => game.camerasList.Find(c => c.room == this)?.currentPalette.darkness ?? 0f;
    /// <summary>How much the room's lights reach the point: each light's alpha, fading to nothing at its radius.</summary>
    public float LightSourceExposure(Vector2 pos)
    {
        float exposure = 0f;
        foreach (var obj in updateList) if (obj is LightSource l && l.rad > 0f) exposure += l.alpha * Mathf.InverseLerp(l.rad, 0f, Vector2.Distance(pos, l.pos));
        return Mathf.Clamp01(exposure);
    }
    /// <summary>
    /// This does nothing in the stub, whereas the game passes the shake on to the cameras viewing
    /// the room.
    /// </summary>
    public void ScreenMovement(Vector2? pos, Vector2 bump, float shake) { }

    public IntVector2 ShorcutEntranceHoleDirection(IntVector2 pos)
    {
        foreach (var d in Custom.fourDirections) if (!GetTile(pos + d).Solid) return d;
        return new IntVector2(0, 0);
    }

    /// <summary>Sight is blocked by any solid tile on the straight line between the two points.</summary>
    public bool VisualContact(Vector2 a, Vector2 b)
    {
        float dist = Vector2.Distance(a, b);
        int steps = Mathf.Max(1, Mathf.CeilToInt(dist / 10f));
        for (int i = 0; i <= steps; i++) if (GetTile(Vector2.Lerp(a, b, i / (float)steps)).Solid) return false;
        return true;
    }
    public bool VisualContact(WorldCoordinate a, WorldCoordinate b) => a.room == b.room && VisualContact(MiddleOfTile(a), MiddleOfTile(b));

    public void AddObject(UpdatableAndDeletable obj)
    {
        if (obj == null || updateList.Contains(obj)) return;
        obj.room = this;
        updateList.Add(obj);
        if (obj is PhysicalObject po)
        {
            physicalObjects[Mathf.Clamp(po.collisionLayer, 0, physicalObjects.Length - 1)].Add(po);
            if (po.abstractPhysicalObject != null && po.abstractPhysicalObject.pos.room != abstractRoom.index) abstractRoom.AddEntity(po.abstractPhysicalObject);
            foreach (var cam in game.camerasList) if (cam.room == this) cam.NewObjectInRoom(po);
        }
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        if (obj is PhysicalObject po) foreach (var l in physicalObjects) l.Remove(po);
        if (obj.room == this) obj.room = null;
    }

    public void InGameNoise(Noise.InGameNoise noise)
    {
        noises.Add(noise);
        foreach (var c in abstractRoom.creatures.ToArray()) c.abstractAI?.RealAI?.noiseTracker?.HeardNoise(noise);
    }

    /// <summary>
    /// The loop flag is ignored here, so a looping sound is recorded once like any other.
    /// </summary>
    public ChunkSoundEmitter PlaySound(SoundID soundId, BodyChunk chunk, bool loop, float vol, float pitch)
    {
        var e = new ChunkSoundEmitter(soundId, chunk, vol, pitch);
        playedSounds.Add(e);
        return e;
    }
    public void PlaySound(SoundID soundId, Vector2 pos) => PlaySound(soundId, pos, 1f, 1f);
    public void PlaySound(SoundID soundId, Vector2 pos, float vol, float pitch) => playedSounds.Add(new ChunkSoundEmitter(soundId, null, vol, pitch));

    /// <summary>One tick: every object updates; the deleted ones leave the room. A creature at a den tile gets its chance to enter.
    /// Then the social-event recognizer looks for offerings.</summary>
    public void Update()
    {
        evenUpdate = !evenUpdate;
        foreach (var obj in updateList.ToArray())
        {
            if (obj.slatedForDeletetion || obj.room != this) { RemoveObject(obj); continue; }
            obj.Update(evenUpdate);
            if (obj is PhysicalObject drawn && drawn.room == this) drawn.graphicsModule?.Update();
            if (obj is PhysicalObject po && po.abstractPhysicalObject != null && po.room == this && po.bodyChunks.Length > 0)
            {
                po.abstractPhysicalObject.pos = GetWorldCoordinate(po.firstChunk.pos);
                // A creature that goes into a den entrance, or stands in one, gets its chance to enter the den.
                if (po is Creature c2 && c2.Consious && (c2.enteringShortCut.HasValue || GetTile(c2.mainBodyChunk.pos).Terrain == Tile.TerrainType.ShortcutEntrance))
                {
                    IntVector2 entrance = c2.enteringShortCut ?? GetTilePosition(c2.mainBodyChunk.pos);
                    c2.enteringShortCut = null;
                    if (System.Array.Exists(shortcuts, sc => sc.StartTile == entrance && sc.shortCutType == ShortcutData.Type.CreatureHole))
                        c2.abstractCreature.OpportunityToEnterDen(GetWorldCoordinate(entrance));
                }
            }
        }
        for (int i = updateList.Count - 1; i >= 0; i--) if (updateList[i].slatedForDeletetion) RemoveObject(updateList[i]);
        socialEventRecognizer.Update();
        noises.Clear();
    }
}

public static class SharedPhysics
{
    public struct CollisionResult
    {
        public PhysicalObject obj;
        public BodyChunk chunk;
        public PhysicalObject.Appendage.Pos onAppendagePos;
        public Vector2 collisionPoint;
        /// <summary>
        /// The hitSomething argument is dropped here, while the game's collision result keeps it as
        /// a field; in this stub a hit is shown only by obj being non-null.
        /// </summary>
        public CollisionResult(PhysicalObject obj, BodyChunk chunk, PhysicalObject.Appendage.Pos onAppendagePos, bool hitSomething, Vector2 collisionPoint)
        { this.obj = obj; this.chunk = chunk; this.onAppendagePos = onAppendagePos; this.collisionPoint = collisionPoint; }
    }

    public struct TerrainCollisionData
    {
        public Vector2 pos, vel;
        public float rad;
        public IntVector2 contactPoint;
        /// <summary>
        /// The lastPos and goThroughFloors arguments are ignored here, while the game's collision
        /// data keeps both.
        /// </summary>
        public TerrainCollisionData Set(Vector2 pos, Vector2 lastPos, Vector2 vel, float rad, IntVector2 contactPoint, bool goThroughFloors)
        {
            this.pos = pos; this.vel = vel; this.rad = rad; this.contactPoint = contactPoint;
            return this;
        }
    }

    /// <summary>First solid tile on the way from a to b, if any.</summary>
    public static IntVector2? ExactTerrainRayTrace(Room room, Vector2 a, Vector2 b)
    {
        if (room == null) return null;
        int steps = Mathf.Max(1, Mathf.CeilToInt(Vector2.Distance(a, b) / 5f));
        for (int i = 0; i <= steps; i++)
        {
            Vector2 p = Vector2.Lerp(a, b, i / (float)steps);
            if (room.GetTile(p).Solid) return room.GetTilePosition(p);
        }
        return null;
    }

    /// <summary>The nearest chunk of any object in the layer that the segment from a to b passes within rad of.</summary>
    public static CollisionResult TraceProjectileAgainstBodyChunks(object projectile, Room room, Vector2 a, ref Vector2 b, float rad, int collisionLayer, PhysicalObject exemptObject, bool hitAppendages)
    {
        var best = new CollisionResult();
        if (room == null) return best;
        float bestT = float.MaxValue;
        Vector2 d = b - a;
        float len2 = Mathf.Max(d.sqrMagnitude, 1E-06f);
        for (int l = 0; l < room.physicalObjects.Length; l++)
        {
            if (collisionLayer > -1 && l != collisionLayer && collisionLayer < room.physicalObjects.Length) continue;
            foreach (var obj in room.physicalObjects[l])
            {
                if (obj == exemptObject || obj == projectile) continue;
                foreach (var c in obj.bodyChunks)
                {
                    float t = Mathf.Clamp01(Vector2.Dot(c.pos - a, d) / len2);
                    Vector2 closest = a + d * t;
                    if (Custom.DistLess(closest, c.pos, c.rad + rad) && t < bestT)
                    {
                        bestT = t;
                        best = new CollisionResult(obj, c, null, true, closest);
                    }
                }
            }
        }
        if (best.obj != null) b = best.collisionPoint;
        return best;
    }

    public static TerrainCollisionData HorizontalCollision(Room room, TerrainCollisionData cd) => Collide(room, cd, 0);
    public static TerrainCollisionData VerticalCollision(Room room, TerrainCollisionData cd) => Collide(room, cd, 1);
    /// <summary>
    /// This returns the data unchanged, while the game adjusts position and speed for sloped tiles
    /// here.
    /// </summary>
    public static TerrainCollisionData SlopesVertically(Room room, TerrainCollisionData cd) => cd;

    private static TerrainCollisionData Collide(Room room, TerrainCollisionData cd, int axis)
    {
        float v = axis == 0 ? cd.vel.x : cd.vel.y;
        if (room == null || v == 0f) return cd;
        int dir = v > 0f ? 1 : -1;
        Vector2 edge = cd.pos + (axis == 0 ? new Vector2(dir * cd.rad, 0f) : new Vector2(0f, dir * cd.rad));
        IntVector2 t = room.GetTilePosition(edge);
        if (!room.GetTile(t).Solid) return cd;
        if (axis == 0) { cd.pos.x = dir > 0 ? t.x * 20f - cd.rad : (t.x + 1) * 20f + cd.rad; cd.vel.x = 0f; cd.contactPoint.x = dir; }
        else { cd.pos.y = dir > 0 ? t.y * 20f - cd.rad : (t.y + 1) * 20f + cd.rad; cd.vel.y = 0f; cd.contactPoint.y = dir; }
        return cd;
    }
}
