// Stand-in for the game's room pathing: the AI map of a room (AImap, AItile and its accessibility,
// worked out from the room's tiles), movement connections between tiles, and the pathfinder
// (PathFinder, StandardPather): a search over the tiles of the realized room that the creature's
// template may use, each step weighed by the template's path costs and the AI's travel preference,
// toward the destination (or toward the room's pipes when the destination is in another room).
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public struct MovementConnection : IEquatable<MovementConnection>
{
    public enum MovementType
    {
        Standard, ReachOverGap, ReachUp, ReachDown, SemiDiagonalReach, DropToFloor, DropToClimb, DropToWater,
        OpenDiagonal, Slope, CeilingSlope, ShortCut, NPCTransportation, OutsideRoom,
        BetweenRooms, OffScreenMovement, OffScreenUnallowed
    }

    public MovementType type;
    public WorldCoordinate startCoord, destinationCoord;
    public int distance;

    public MovementConnection(MovementType type, WorldCoordinate startCoord, WorldCoordinate destinationCoord, int distance)
    {
        this.type = type; this.startCoord = startCoord; this.destinationCoord = destinationCoord; this.distance = distance;
    }

    public IntVector2 StartTile => startCoord.Tile;
    public IntVector2 DestTile => destinationCoord.Tile;

    public static bool operator ==(MovementConnection a, MovementConnection b)
        => a.type == b.type && a.startCoord == b.startCoord && a.destinationCoord == b.destinationCoord && a.distance == b.distance;
    public static bool operator !=(MovementConnection a, MovementConnection b) => !(a == b);
    public bool Equals(MovementConnection o) => this == o;
    public override bool Equals(object o) => o is MovementConnection m && m == this;
    public override int GetHashCode() => (startCoord.GetHashCode() * 397 + destinationCoord.GetHashCode()) * 31 + (int)type;
    public override string ToString() => $"{type} {startCoord} -> {destinationCoord}";
}

public class AItile
{
    public enum Accessibility { OffScreen, Floor, Corridor, Climb, Wall, Ceiling, Air, Solid }

    public Accessibility acc;
    /// <summary>Solid on both sides, left and right or above and below.</summary>
    public bool narrowSpace;
    /// <summary>Tiles (8-way) to the nearest solid tile.</summary>
    public int terrainProximity;
    /// <summary>Tiles down to the ground, and the same averaged over two tiles to each side.</summary>
    public int floorAltitude, smoothedFloorAltitude;
    /// <summary>Area in tiles seen from here, estimated from 16 sight rays of up to 30 tiles.</summary>
    public int visibility;

    public AItile(Accessibility acc) { this.acc = acc; }
}

public class AImap
{
    public Room room;
    private AItile[,] map;
    private static readonly AItile outside = new AItile(AItile.Accessibility.Solid);

    public AImap(Room room) { this.room = room; }

    public int width => room.TileWidth;
    public int height => room.TileHeight;
    private AItile[,] Map => map ?? (map = Build());

    private bool Solid(int x, int y) => room.GetTile(x, y).Solid;

    /// <summary>Reads the room's tiles once they are first asked for.</summary>
    private AItile[,] Build()
    {
        int w = width, h = height;
        var m = new AItile[w, h];
        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                Room.Tile t = room.GetTile(x, y);
                bool narrow = !t.Solid && (Solid(x - 1, y) && Solid(x + 1, y) || Solid(x, y - 1) && Solid(x, y + 1));
                AItile.Accessibility acc =
                    t.Solid ? AItile.Accessibility.Solid
                    : narrow || t.Terrain == Room.Tile.TerrainType.ShortcutEntrance ? AItile.Accessibility.Corridor
                    : t.Terrain == Room.Tile.TerrainType.Floor || Solid(x, y - 1) || room.GetTile(x, y - 1).Terrain == Room.Tile.TerrainType.Floor ? AItile.Accessibility.Floor
                    : t.AnyBeam ? AItile.Accessibility.Climb
                    : Solid(x - 1, y) || Solid(x + 1, y) ? AItile.Accessibility.Wall
                    : Solid(x, y + 1) ? AItile.Accessibility.Ceiling
                    : AItile.Accessibility.Air;
                m[x, y] = new AItile(acc) { narrowSpace = narrow, floorAltitude = t.Solid ? 0 : y > 0 && !Solid(x, y - 1) && room.GetTile(x, y - 1).Terrain != Room.Tile.TerrainType.Floor ? m[x, y - 1].floorAltitude + 1 : 1 };
            }
        }
        // Chebyshev distance to the nearest solid tile (outside the grid is solid), by two sweeps.
        var d = new int[w, h];
        for (int x = 0; x < w; x++)
            for (int y = 0; y < h; y++)
                d[x, y] = m[x, y].acc == AItile.Accessibility.Solid ? 0 : Math.Min(Math.Min(x + 1, y + 1), Math.Min(w - x, h - y));
        for (int pass = 0; pass < 2; pass++)
        {
            int s = pass == 0 ? 1 : -1;
            for (int j = 0; j < h; j++)
            {
                int y = pass == 0 ? j : h - 1 - j;
                for (int i = 0; i < w; i++)
                {
                    int x = pass == 0 ? i : w - 1 - i;
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        int nx = x + dx, ny = y - s;
                        if (nx >= 0 && nx < w && ny >= 0 && ny < h) d[x, y] = Math.Min(d[x, y], d[nx, ny] + 1);
                    }
                    if (x - s >= 0 && x - s < w) d[x, y] = Math.Min(d[x, y], d[x - s, y] + 1);
                }
            }
        }
        for (int x = 0; x < w; x++)
        {
            for (int y = 0; y < h; y++)
            {
                AItile a = m[x, y];
                a.terrainProximity = d[x, y];
                if (a.acc == AItile.Accessibility.Solid) continue;
                int sum = 0, n = 0;
                for (int nx = Math.Max(0, x - 2); nx <= Math.Min(w - 1, x + 2); nx++)
                    if (m[nx, y].acc != AItile.Accessibility.Solid) { sum += m[nx, y].floorAltitude; n++; }
                a.smoothedFloorAltitude = Mathf.RoundToInt(sum / (float)n);
                float area = 0f;
                for (int r = 0; r < 16; r++)
                {
                    float ang = r * Mathf.PI / 8f, len = 0f;
                    while (len < 30f && !Solid(Mathf.FloorToInt(x + 0.5f + Mathf.Cos(ang) * (len + 1f)), Mathf.FloorToInt(y + 0.5f + Mathf.Sin(ang) * (len + 1f)))) len++;
                    area += Mathf.PI * len * len / 16f;
                }
                a.visibility = Mathf.RoundToInt(area);
            }
        }
        return m;
    }

    /// <summary>The tile's AI data; outside the room is solid.</summary>
    public AItile getAItile(int x, int y) => x >= 0 && y >= 0 && x < width && y < height ? Map[x, y] : outside;
    public AItile getAItile(IntVector2 pos) => getAItile(pos.x, pos.y);
    public AItile getAItile(Vector2 pos) => getAItile(room.GetTilePosition(pos));
    public AItile getAItile(WorldCoordinate pos) => getAItile(pos.x, pos.y);

    public int getTerrainProximity(IntVector2 pos) => getAItile(pos).terrainProximity;
    public int getTerrainProximity(Vector2 pos) => getAItile(pos).terrainProximity;
    public int getTerrainProximity(WorldCoordinate pos) => getAItile(pos).terrainProximity;

    /// <summary>Not solid, and the template's cost for the tile's accessibility is allowed (or the tile is under
    /// water and the creature can be in water).</summary>
    public bool TileAccessibleToCreature(int x, int y, CreatureTemplate crit)
    {
        AItile t = getAItile(x, y);
        if (t.acc == AItile.Accessibility.Solid) return false;
        PathCost[] prefs = crit.pathingPreferencesTiles;
        if (prefs == null || (int)t.acc >= prefs.Length || prefs[(int)t.acc] == null || prefs[(int)t.acc].Allowed) return true;
        return crit.waterRelationship != CreatureTemplate.WaterRelationship.AirOnly && room.PointSubmerged(room.MiddleOfTile(x, y));
    }
    public bool TileAccessibleToCreature(IntVector2 pos, CreatureTemplate crit) => TileAccessibleToCreature(pos.x, pos.y, crit);
    public bool TileAccessibleToCreature(Vector2 pos, CreatureTemplate crit) => TileAccessibleToCreature(room.GetTilePosition(pos), crit);

    public bool WorldCoordinateAccessibleToCreature(WorldCoordinate pos, CreatureTemplate crit)
        => pos.room == room.abstractRoom.index && pos.TileDefined && TileAccessibleToCreature(pos.x, pos.y, crit);
}

public class PathFinder : AIModule
{
    public AbstractCreature creature;
    public int stepsPerFrame = 10, accessibilityStepsPerFrame = 10;
    /// <summary>Whether the creature may go where it cannot come back from (every step here can be walked back).</summary>
    public bool walkPastPointOfNoReturn = true;
    protected WorldCoordinate destination;
    private bool[,] reach;
    private Room reachRoom;
    private IntVector2 reachFrom;

    public PathFinder(ArtificialIntelligence AI, World world, AbstractCreature creature) : base(AI)
    {
        this.creature = creature;
        destination = creature.pos;
    }

    public WorldCoordinate GetDestination => destination;
    public virtual void SetDestination(WorldCoordinate destination) => this.destination = destination;

    /// <summary>The creature's tile, read off its body when it is in a room.</summary>
    protected IntVector2 CreatureTile(Room r) => creature.realizedCreature?.room == r ? r.GetTilePosition(creature.realizedCreature.mainBodyChunk.pos) : creature.pos.Tile;

    /// <summary>Whether the tile can be walked to from where the creature is, over tiles its template may use.</summary>
    public bool CoordinateReachable(WorldCoordinate coord)
    {
        Room r = AI.room;
        if (r == null || coord.room != r.abstractRoom.index || !coord.TileDefined || !r.IsPositionInsideBoundries(coord.Tile)) return false;
        IntVector2 from = CreatureTile(r);
        if (reach == null || reachRoom != r || reachFrom != from)
        {
            reachRoom = r;
            reachFrom = from;
            reach = new bool[r.TileWidth, r.TileHeight];
            var queue = new Queue<IntVector2>();
            for (int rad = 0; rad < 3 && queue.Count == 0; rad++)
                for (int x = from.x - rad; x <= from.x + rad; x++)
                    for (int y = from.y - rad; y <= from.y + rad; y++)
                        Visit(r, new IntVector2(x, y), queue);
            while (queue.Count > 0)
            {
                IntVector2 t = queue.Dequeue();
                foreach (IntVector2 d in Custom.fourDirections) Visit(r, t + d, queue);
            }
        }
        return reach[coord.x, coord.y];
    }

    private void Visit(Room r, IntVector2 t, Queue<IntVector2> queue)
    {
        if (!r.IsPositionInsideBoundries(t) || reach[t.x, t.y] || !r.aimap.TileAccessibleToCreature(t, creature.creatureTemplate)) return;
        reach[t.x, t.y] = true;
        queue.Enqueue(t);
    }

    public bool CoordinateReachableAndGetbackable(WorldCoordinate coord) => CoordinateReachable(coord);
    public bool CoordinatePossibleToGetBackFrom(WorldCoordinate coord) => CoordinateReachable(coord);
}

public class StandardPather : PathFinder
{
    public List<MovementConnection> pastConnections = new List<MovementConnection>();
    private float[,] cost;
    private IntVector2[,] next;
    private Room fieldRoom;
    private WorldCoordinate fieldDestination;
    private int fieldAge;

    public StandardPather(ArtificialIntelligence AI, World world, AbstractCreature creature) : base(AI, world, creature) { }

    public override void Update() => fieldAge++;

    /// <summary>The next step from the origin toward the destination, or default when the origin is there already or
    /// no way leads there. At a den or pipe that the destination asks for, the step goes into the shortcut.</summary>
    public MovementConnection FollowPath(WorldCoordinate originPos, bool actuallyFollowingThisPath)
    {
        Room r = AI.room;
        if (r == null || originPos.room != r.abstractRoom.index || !originPos.TileDefined || !r.IsPositionInsideBoundries(originPos.Tile)) return default;
        IntVector2 o = originPos.Tile;
        bool atOldGoal = cost != null && fieldRoom == r && cost[o.x, o.y] == 0f;
        // The search is redone for a new destination (at most every 5 ticks, unless the old goal is reached) and
        // every 100 ticks, so the travel preferences it weighed stay current.
        if (cost == null || fieldRoom != r || fieldDestination != destination && (fieldAge >= 5 || atOldGoal) || fieldAge >= 100) BuildField(r);

        MovementConnection connection = default;
        if (cost[o.x, o.y] == 0f)
        {
            bool otherRoom = destination.room != r.abstractRoom.index;
            foreach (ShortcutData s in r.shortcuts)
            {
                if (s.StartTile != o || !otherRoom && !destination.NodeDefined) continue;
                connection = new MovementConnection(s.shortCutType == ShortcutData.Type.NPCTransportation ? MovementConnection.MovementType.NPCTransportation : MovementConnection.MovementType.ShortCut, originPos, destination, 1);
            }
        }
        else if (cost[o.x, o.y] < float.MaxValue)
        {
            connection = Connection(r, o, next[o.x, o.y]);
        }
        else
        {
            // Off the searched tiles (where the travel preference forbids being, say): the first step toward the
            // nearest tile, over tiles the creature can be on, from which the search leads on.
            int w = r.TileWidth, h = r.TileHeight;
            var from = new int[w * h];
            for (int i = 0; i < from.Length; i++) from[i] = -1;
            var queue = new Queue<IntVector2>();
            queue.Enqueue(o);
            from[o.x * h + o.y] = o.x * h + o.y;
            while (queue.Count > 0 && connection == default)
            {
                IntVector2 t = queue.Dequeue();
                foreach (IntVector2 d in Custom.fourDirections)
                {
                    IntVector2 u = t + d;
                    if (!r.IsPositionInsideBoundries(u) || from[u.x * h + u.y] > -1 || !r.aimap.TileAccessibleToCreature(u, creature.creatureTemplate)) continue;
                    from[u.x * h + u.y] = t.x * h + t.y;
                    if (cost[u.x, u.y] < float.MaxValue)
                    {
                        IntVector2 step = u;
                        while (from[step.x * h + step.y] != o.x * h + o.y) step = new IntVector2(from[step.x * h + step.y] / h, from[step.x * h + step.y] % h);
                        connection = Connection(r, o, step);
                        break;
                    }
                    queue.Enqueue(u);
                }
            }
        }
        if (actuallyFollowingThisPath && connection != default)
        {
            pastConnections.Add(connection);
            if (pastConnections.Count > 20) pastConnections.RemoveAt(0);
        }
        return connection;
    }

    private MovementConnection Connection(Room r, IntVector2 from, IntVector2 to)
    {
        var type = MovementConnection.MovementType.Standard;
        if (from.x != to.x && from.y != to.y) type = MovementConnection.MovementType.OpenDiagonal;
        else if (to.y < from.y)
        {
            bool fromWet = r.PointSubmerged(r.MiddleOfTile(from)), toWet = r.PointSubmerged(r.MiddleOfTile(to));
            if (toWet && !fromWet) type = MovementConnection.MovementType.DropToWater;
            else if (!toWet && r.aimap.getAItile(to).acc == AItile.Accessibility.Air) type = MovementConnection.MovementType.DropToFloor;
        }
        return new MovementConnection(type, r.GetWorldCoordinate(from), r.GetWorldCoordinate(to), 1);
    }

    /// <summary>The template's cost of the destination tile's accessibility plus the connection's (1 each when the template
    /// sets none), under water scaled by its water pathing resistance.</summary>
    private PathCost BaseCost(Room r, MovementConnection c)
    {
        CreatureTemplate t = creature.creatureTemplate;
        int acc = (int)r.aimap.getAItile(c.DestTile).acc, type = (int)c.type;
        PathCost tile = t.pathingPreferencesTiles != null && acc < t.pathingPreferencesTiles.Length ? t.pathingPreferencesTiles[acc] : null;
        PathCost conn = t.pathingPreferencesConnections != null && type < t.pathingPreferencesConnections.Length ? t.pathingPreferencesConnections[type] : null;
        PathCost sum = (tile ?? new PathCost(1f, PathCost.Legality.Allowed)) + (conn ?? new PathCost(1f, PathCost.Legality.Allowed));
        if (t.waterPathingResistance > 0f && r.PointSubmerged(r.MiddleOfTile(c.DestTile))) sum.resistance *= t.waterPathingResistance;
        return sum;
    }

    /// <summary>Cheapest cost to the goal from every tile, searched back from the goal tiles: the destination tile (or the
    /// usable tiles next to it), or the room's pipes when the destination is in another room.</summary>
    private void BuildField(Room r)
    {
        fieldRoom = r;
        fieldDestination = destination;
        fieldAge = 0;
        int w = r.TileWidth, h = r.TileHeight;
        cost = new float[w, h];
        next = new IntVector2[w, h];
        for (int x = 0; x < w; x++) for (int y = 0; y < h; y++) cost[x, y] = float.MaxValue;
        CreatureTemplate template = creature.creatureTemplate;
        var open = new SortedSet<(float cost, int index)>();
        void Goal(IntVector2 t)
        {
            if (!r.IsPositionInsideBoundries(t) || cost[t.x, t.y] == 0f) return;
            cost[t.x, t.y] = 0f;
            open.Add((0f, t.x * h + t.y));
        }
        if (destination.room != r.abstractRoom.index)
        {
            foreach (ShortcutData s in r.shortcuts)
                if (s.shortCutType != ShortcutData.Type.CreatureHole && s.shortCutType != ShortcutData.Type.DeadEnd) Goal(s.StartTile);
        }
        else if (destination.TileDefined && r.IsPositionInsideBoundries(destination.Tile))
        {
            if (r.aimap.TileAccessibleToCreature(destination.Tile, template)) Goal(destination.Tile);
            else foreach (IntVector2 d in Custom.eightDirections) if (r.aimap.TileAccessibleToCreature(destination.Tile + d, template)) Goal(destination.Tile + d);
        }
        while (open.Count > 0)
        {
            var (c, index) = open.Min;
            open.Remove(open.Min);
            var v = new IntVector2(index / h, index % h);
            if (c > cost[v.x, v.y]) continue;
            foreach (IntVector2 d in Custom.fourDirections)
            {
                IntVector2 u = v + d;
                if (!r.IsPositionInsideBoundries(u) || !r.aimap.TileAccessibleToCreature(u, template)) continue;
                MovementConnection step = Connection(r, u, v);
                PathCost pc = AI.TravelPreference(step, BaseCost(r, step));
                if (!pc.Allowed) continue;
                float total = c + Mathf.Max(0.1f, pc.resistance);
                if (total >= cost[u.x, u.y]) continue;
                if (cost[u.x, u.y] < float.MaxValue) open.Remove((cost[u.x, u.y], u.x * h + u.y));
                cost[u.x, u.y] = total;
                next[u.x, u.y] = v;
                open.Add((total, u.x * h + u.y));
            }
        }
    }
}
