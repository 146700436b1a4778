// Stand-in for the game's maths helpers (RWCustom.Custom, IntVector2), its world coordinates,
// entity IDs and HSL colours: real maths on the inputs given.
using System;
using UnityEngine;

namespace RWCustom
{
    public struct IntVector2 : IEquatable<IntVector2>
    {
        public int x, y;
        public IntVector2(int x, int y) { this.x = x; this.y = y; }
        public Vector2 ToVector2() => new Vector2(x, y);
        public float FloatDist(IntVector2 o) => Mathf.Sqrt((x - o.x) * (x - o.x) + (y - o.y) * (y - o.y));
        public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new IntVector2(a.x + b.x, a.y + b.y);
        public static IntVector2 operator *(IntVector2 a, int d) => new IntVector2(a.x * d, a.y * d);
        public static bool operator ==(IntVector2 a, IntVector2 b) => a.x == b.x && a.y == b.y;
        public static bool operator !=(IntVector2 a, IntVector2 b) => !(a == b);
        public bool Equals(IntVector2 o) => this == o;
        public override bool Equals(object o) => o is IntVector2 v && v == this;
        public override int GetHashCode() => x * 7919 + y;
        public override string ToString() => $"({x}, {y})";
    }

    public static class Custom
    {
        public static IntVector2[] fourDirections = { new IntVector2(-1, 0), new IntVector2(0, -1), new IntVector2(1, 0), new IntVector2(0, 1) };
        public static IntVector2[] eightDirections = { new IntVector2(-1, 0), new IntVector2(-1, -1), new IntVector2(0, -1), new IntVector2(1, -1), new IntVector2(1, 0), new IntVector2(1, 1), new IntVector2(0, 1), new IntVector2(-1, 1) };

        public static void Log(params string[] values) => Debug.Log(string.Join(" ", values));
        public static Vector2 DirVec(Vector2 from, Vector2 to) => (to - from).normalized;
        public static float Dist(Vector2 a, Vector2 b) => (a - b).magnitude;
        public static bool DistLess(Vector2 a, Vector2 b, float dist) => (a - b).sqrMagnitude < dist * dist;
        public static Vector2 RNV() => DegToVec(UnityEngine.Random.value * 360f);
        public static Vector2 DegToVec(float deg) => new Vector2(Mathf.Sin(deg * Mathf.PI / 180f), Mathf.Cos(deg * Mathf.PI / 180f));
        public static float VecToDeg(Vector2 v) => Mathf.Atan2(v.x, v.y) / Mathf.PI * 180f;
        public static float AimFromOneVectorToAnother(Vector2 a, Vector2 b) => VecToDeg(b - a);
        public static Vector2 PerpendicularVector(Vector2 v) { v = v.normalized; return new Vector2(-v.y, v.x); }
        public static Vector2 PerpendicularVector(Vector2 a, Vector2 b) => PerpendicularVector(b - a);
        public static Vector2 IntVector2ToVector2(IntVector2 v) => new Vector2(v.x, v.y);
        public static int IntClamp(int v, int min, int max) => v < min ? min : (v > max ? max : v);
        public static int ManhattanDistance(IntVector2 a, IntVector2 b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
        public static int ManhattanDistance(WorldCoordinate a, WorldCoordinate b) => ManhattanDistance(a.Tile, b.Tile);
        public static float LerpMap(float v, float a, float b, float c, float d) => Mathf.Lerp(c, d, Mathf.InverseLerp(a, b, v));
        public static float LerpMap(float v, float a, float b, float c, float d, float exponent) => Mathf.Lerp(c, d, Mathf.Pow(Mathf.InverseLerp(a, b, v), exponent));
        public static float LerpAndTick(float from, float to, float lerp, float tick)
        {
            from = Mathf.Lerp(from, to, lerp);
            return from < to ? Mathf.Min(from + tick, to) : Mathf.Max(from - tick, to);
        }
        /// <summary>The base varied by up to maxVariation either way, kept within 0..1.</summary>
        public static float ClampedRandomVariation(float baseValue, float maxVariation, float clamp)
            => Mathf.Clamp01(baseValue + Mathf.Lerp(-maxVariation, maxVariation, UnityEngine.Random.value));
        /// <summary>The base varied by up to maxVariation either way, wrapped at 1.</summary>
        public static float WrappedRandomVariation(float baseValue, float maxVariation, float wrap)
        {
            float v = baseValue + Mathf.Lerp(-maxVariation, maxVariation, UnityEngine.Random.value);
            return v - Mathf.Floor(v);
        }
        public static Vector2 RotateAroundOrigo(Vector2 v, float degAng)
        {
            float r = -degAng * Mathf.PI / 180f, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }
        /// <summary>Signed distance from a point to the line through a and b.</summary>
        public static float DistanceToLine(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 d = b - a;
            float len = d.magnitude;
            if (len < 1E-05f) return Dist(p, a);
            return ((p.x - a.x) * d.y - (p.y - a.y) * d.x) / len;
        }
        public static Vector2 Bezier(Vector2 A, Vector2 cA, Vector2 B, Vector2 cB, float f)
        {
            float u = 1f - f;
            return A * (u * u * u) + cA * (3f * u * u * f) + cB * (3f * u * f * f) + B * (f * f * f);
        }
        /// <summary>Elbow position of a two-segment limb from va to vc with lengths A and B, bent to the flip side.</summary>
        public static Vector2 InverseKinematic(Vector2 va, Vector2 vc, float A, float B, float flip)
        {
            float C = Dist(va, vc);
            float cos = Mathf.Clamp((C * C + A * A - B * B) / (2f * Mathf.Max(C, 0.01f) * A), -1f, 1f);
            float ang = (float)Math.Acos(cos) * 180f / Mathf.PI * (flip >= 0f ? 1f : -1f);
            return va + RotateAroundOrigo(DirVec(va, vc), ang) * A;
        }
    }
}

public struct WorldCoordinate : IEquatable<WorldCoordinate>
{
    public int room, x, y, abstractNode;
    public WorldCoordinate(int room, int x, int y, int abstractNode) { this.room = room; this.x = x; this.y = y; this.abstractNode = abstractNode; }
    public RWCustom.IntVector2 Tile => new RWCustom.IntVector2(x, y);
    public bool TileDefined => x > -1 && y > -1;
    public bool NodeDefined => abstractNode > -1;
    /// <summary>A copy that keeps the room and node but forgets the tile.</summary>
    public WorldCoordinate WashTileData() => new WorldCoordinate(room, -1, -1, abstractNode);
    public static bool operator ==(WorldCoordinate a, WorldCoordinate b) => a.room == b.room && a.x == b.x && a.y == b.y && a.abstractNode == b.abstractNode;
    public static bool operator !=(WorldCoordinate a, WorldCoordinate b) => !(a == b);
    public bool Equals(WorldCoordinate o) => this == o;
    public override bool Equals(object o) => o is WorldCoordinate w && w == this;
    public override int GetHashCode() => ((room * 397 + x) * 397 + y) * 397 + abstractNode;
    public override string ToString() => $"{room}.{x}.{y}.{abstractNode}";
}

public struct EntityID : IEquatable<EntityID>
{
    public int spawner, number, altSeed;
    public EntityID(int spawner, int number) { this.spawner = spawner; this.number = number; altSeed = -1; }
    public int RandomSeed => altSeed > -1 ? altSeed : number;
    public static bool operator ==(EntityID a, EntityID b) => a.spawner == b.spawner && a.number == b.number;
    public static bool operator !=(EntityID a, EntityID b) => !(a == b);
    public bool Equals(EntityID o) => this == o;
    public override bool Equals(object o) => o is EntityID e && e == this;
    public override int GetHashCode() => spawner * 65599 + number;
    public override string ToString() => $"ID.{spawner}.{number}";
    public static EntityID FromString(string s)
    {
        string[] p = s.Split('.');
        // Only the spawner and number parts are read here, so altSeed always stays -1. The game's
        // ID string carries altSeed as a fourth dot-separated part when it is set, and the game's
        // parser reads it back.
        return new EntityID(int.Parse(p[1]), int.Parse(p[2]));
    }
}

public struct HSLColor
{
    public float hue, saturation, lightness;
    public HSLColor(float hue, float saturation, float lightness) { this.hue = hue; this.saturation = saturation; this.lightness = lightness; }
    public Color rgb
    {
        get
        {
            float q = lightness < 0.5f ? lightness * (1f + saturation) : lightness + saturation - lightness * saturation, p = 2f * lightness - q;
            float H(float t) { t = t - Mathf.Floor(t); return t < 1f / 6f ? p + (q - p) * 6f * t : t < 0.5f ? q : t < 2f / 3f ? p + (q - p) * (2f / 3f - t) * 6f : p; }
            return new Color(H(hue + 1f / 3f), H(hue), H(hue - 1f / 3f));
        }
    }
}
