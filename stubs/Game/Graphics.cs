// Stand-in for the game's graphics side: GraphicsModule, the IDrawable interface, RoomCamera with its
// SpriteLeaser and sprite layers, RoomPalette (and Unity's Texture2D it is read from), the body parts
// that graphics modules simulate (BodyPart, GenericBodyPart, Limb), and the dev tools' room
// attractiveness categories. Body parts move by real vector maths; nothing is rendered.
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

namespace UnityEngine
{
    /// <summary>A grid of colours; GetPixel clamps to the edges.</summary>
    public class Texture2D
    {
        public readonly int width, height;
        private readonly Color[] pixels;
        public Texture2D(int width, int height) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color; }
    }
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
}

/// <summary>The colours of a room, read from row 7 of a 32 by 16 palette texture as the game lays it out.</summary>
public struct RoomPalette
{
    public Texture2D texture;
    public Color blackColor, waterColor1, waterColor2;
    public float darkness;
    public RoomPalette(Texture2D texture)
    {
        this.texture = texture;
        blackColor = texture.GetPixel(2, 7);
        waterColor1 = texture.GetPixel(4, 7);
        waterColor2 = texture.GetPixel(5, 7);
        darkness = 1f - texture.GetPixel(30, 7).r;
    }
}

public abstract class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    public BodyPart[] bodyParts;
    public bool culled, lastCulled;

    public GraphicsModule(PhysicalObject ow, bool internalContainers) { owner = ow; }

    /// <summary>Culled while the owner is in no room or its room has no camera on it.</summary>
    public virtual bool ShouldBeCulled => owner.room == null || !owner.room.BeingViewed;

    public virtual void Update()
    {
        lastCulled = culled;
        culled = ShouldBeCulled;
        if (lastCulled && !culled) Reset();
    }

    /// <summary>Puts every body part back on the owner's first chunk, at rest.</summary>
    public virtual void Reset()
    {
        if (bodyParts == null) return;
        foreach (BodyPart part in bodyParts) part?.Reset(owner.firstChunk.pos);
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }

    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    /// <summary>Moves every sprite into the given container, Midground when none is given.</summary>
    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Midground");
        foreach (FSprite sprite in sLeaser.sprites)
        {
            if (sprite == null) continue;
            sprite.RemoveFromContainer();
            newContatiner.AddChild(sprite);
        }
    }

    /// <summary>Hides the sprites when culling starts, shows them when it ends, and drops them once the
    /// owner is deleted or has left the camera's room.</summary>
    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (culled != lastCulled)
            foreach (FSprite sprite in sLeaser.sprites) if (sprite != null) sprite.isVisible = !culled;
        if (owner.slatedForDeletetion || owner.room != rCam.room) sLeaser.CleanSpritesAndRemove();
    }
}

public class RoomCamera
{
    /// <summary>The game's sprite layers, back to front.</summary>
    public static readonly string[] SpriteLayerNames = { "Shadows", "BackgroundShortcuts", "Background", "Midground", "Items", "Foreground", "ForegroundLights", "Shortcuts", "Water", "GrabShaders", "Bloom", "HUD", "HUD2" };

    public RainWorldGame game;
    public Room room;
    /// <summary>Lower left corner of the view, in room coordinates.</summary>
    public Vector2 pos;
    public RoomPalette currentPalette;
    public FContainer[] SpriteLayers;
    public List<SpriteLeaser> spriteLeasers = new List<SpriteLeaser>();

    public RoomCamera(RainWorldGame game, Room room, Texture2D paletteTexture)
    {
        this.game = game;
        this.room = room;
        currentPalette = new RoomPalette(paletteTexture);
        SpriteLayers = new FContainer[SpriteLayerNames.Length];
        for (int i = 0; i < SpriteLayers.Length; i++) SpriteLayers[i] = new FContainer();
    }

    public FContainer ReturnFContainer(string layerName)
    {
        int i = Array.IndexOf(SpriteLayerNames, layerName);
        if (i < 0) throw new ArgumentException("No sprite layer named " + layerName);
        return SpriteLayers[i];
    }

    /// <summary>Gives a drawable object its sprites; from now on every DrawUpdate draws it.</summary>
    public void NewObjectInRoom(IDrawable obj) => spriteLeasers.Add(new SpriteLeaser(obj, this));

    /// <summary>The host's way in for a physical object: it makes its graphics module, if it has one,
    /// and that module is drawn from now on (once, however often the object is handed in).</summary>
    public void NewObjectInRoom(PhysicalObject obj)
    {
        if (obj.graphicsModule == null) obj.InitiateGraphicsModule();
        if (obj.graphicsModule != null && !spriteLeasers.Exists(s => s.drawableObject == obj.graphicsModule)) NewObjectInRoom(obj.graphicsModule);
    }

    /// <summary>Draws every leaser at the camera position and forgets those whose object let its sprites go.</summary>
    public void DrawUpdate(float timeStacker, float timeSpeed)
    {
        for (int i = 0; i < spriteLeasers.Count; i++) spriteLeasers[i].Update(timeStacker, this, pos);
        spriteLeasers.RemoveAll(s => s.deleteMeNextFrame);
    }

    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;
        public FContainer[] containers;
        public bool deleteMeNextFrame;

        public SpriteLeaser(IDrawable obj, RoomCamera rCam)
        {
            drawableObject = obj;
            obj.InitiateSprites(this, rCam);
            obj.ApplyPalette(this, rCam, rCam.currentPalette);
            obj.AddToContainer(this, rCam, null);
        }

        public void Update(float timeStacker, RoomCamera rCam, Vector2 camPos) => drawableObject.DrawSprites(this, rCam, timeStacker, camPos);

        public void RemoveAllSpritesFromContainer()
        {
            if (sprites != null) foreach (FSprite sprite in sprites) sprite?.RemoveFromContainer();
            if (containers != null) foreach (FContainer container in containers) container?.RemoveFromContainer();
        }

        public void CleanSpritesAndRemove()
        {
            deleteMeNextFrame = true;
            RemoveAllSpritesFromContainer();
        }
    }
}

/// <summary>A point mass of a graphics module (tail tip, mandible, leg end).</summary>
public abstract class BodyPart
{
    public GraphicsModule owner;
    public Vector2 pos, lastPos, vel;
    public float rad, surfaceFric, airFriction;
    public bool terrainContact;

    public BodyPart(GraphicsModule ow) { owner = ow; }

    public virtual void Update()
    {
        lastPos = pos;
        pos += vel;
        vel *= terrainContact ? surfaceFric : airFriction;
    }

    public virtual void Reset(Vector2 resetPoint)
    {
        pos = resetPoint;
        lastPos = resetPoint;
        vel *= 0f;
    }

    /// <summary>Keeps the part within connectionRad of pnt (at exactly that distance when push is set),
    /// pulls it elastically toward pnt, and lets its velocity adapt to the host's.</summary>
    public void ConnectToPoint(Vector2 pnt, float connectionRad, bool push, float elasticMovement, Vector2 hostVel, float adaptVel, float exaggerateVel)
    {
        if (elasticMovement > 0f) vel += (pnt - pos) * elasticMovement;
        vel += hostVel * exaggerateVel;
        if (push || !Custom.DistLess(pos, pnt, connectionRad))
        {
            float dist = Vector2.Distance(pos, pnt);
            Vector2 dir = Custom.DirVec(pos, pnt);
            pos -= dir * (connectionRad - dist);
            vel -= dir * (connectionRad - dist);
        }
        vel -= hostVel;
        vel *= 1f - adaptVel;
        vel += hostVel;
    }

    /// <summary>If the part sits in a solid tile, moves it out through the nearest side that faces open
    /// space (or back to basePoint when there is none) and stops its motion into the wall.</summary>
    public void PushOutOfTerrain(Room room, Vector2 basePoint)
    {
        terrainContact = false;
        if (room == null || !room.GetTile(pos).Solid) return;
        terrainContact = true;
        Vector2 mid = new Vector2(Mathf.Floor(pos.x / 20f) * 20f + 10f, Mathf.Floor(pos.y / 20f) * 20f + 10f);
        Vector2 best = default;
        IntVector2 bestDir = default;
        float bestDist = float.MaxValue;
        foreach (IntVector2 d in Custom.fourDirections)
        {
            if (room.GetTile(mid + d.ToVector2() * 20f).Solid) continue;
            Vector2 exit = d.x != 0 ? new Vector2(mid.x + d.x * (10f + rad), pos.y) : new Vector2(pos.x, mid.y + d.y * (10f + rad));
            float dist = Vector2.Distance(pos, exit);
            if (dist < bestDist) { bestDist = dist; best = exit; bestDir = d; }
        }
        if (bestDist == float.MaxValue)
        {
            if (!room.GetTile(basePoint).Solid) pos = basePoint;
            vel *= 0f;
            return;
        }
        pos = best;
        if (bestDir.x != 0 && Mathf.Sign(vel.x) != bestDir.x) vel.x = 0f;
        if (bestDir.y != 0 && Mathf.Sign(vel.y) != bestDir.y) vel.y = 0f;
    }
}

/// <summary>A body part hanging off a chunk; it collides with the terrain.</summary>
public class GenericBodyPart : BodyPart
{
    public BodyChunk connection;

    public GenericBodyPart(GraphicsModule ow, float rd, float sfFric, float aFric, BodyChunk con) : base(ow)
    {
        rad = rd;
        surfaceFric = sfFric;
        airFriction = aFric;
        connection = con;
    }

    public override void Update()
    {
        base.Update();
        PushOutOfTerrain(owner.owner.room, connection.pos);
    }
}

/// <summary>A limb that dangles, or hunts a position at up to huntSpeed per tick and snaps onto it.</summary>
public class Limb : BodyPart
{
    public class Mode : ExtEnum<Mode>
    {
        public Mode(string value, bool register = false) : base(value, register) { }
        public static readonly Mode HuntRelativePosition = new Mode("HuntRelativePosition", true);
        public static readonly Mode HuntAbsolutePosition = new Mode("HuntAbsolutePosition", true);
        public static readonly Mode Dangle = new Mode("Dangle", true);
    }

    public BodyChunk connection;
    public Mode mode = Mode.Dangle;
    public Vector2 relativeHuntPos, absoluteHuntPos;
    public float huntSpeed, quickness;
    public bool reachedSnapPosition;

    public Limb(GraphicsModule owner, BodyChunk connection, int num, float rad, float sfFric, float aFric, float huntSpeed, float quickness) : base(owner)
    {
        this.connection = connection;
        this.rad = rad;
        surfaceFric = sfFric;
        airFriction = aFric;
        this.huntSpeed = huntSpeed;
        this.quickness = quickness;
    }

    public bool OverLappingHuntPos => Custom.DistLess(pos, absoluteHuntPos, rad + 1f);

    public override void Update()
    {
        base.Update();
        if (mode == Mode.Dangle)
        {
            reachedSnapPosition = false;
            PushOutOfTerrain(owner.owner.room, connection.pos);
            return;
        }
        if (mode == Mode.HuntRelativePosition) absoluteHuntPos = connection.pos + relativeHuntPos;
        if (Custom.DistLess(pos, absoluteHuntPos, huntSpeed))
        {
            pos = absoluteHuntPos;
            vel *= 0f;
            reachedSnapPosition = true;
        }
        else
        {
            vel = Vector2.Lerp(vel, Custom.DirVec(pos, absoluteHuntPos) * huntSpeed, quickness);
            reachedSnapPosition = false;
        }
    }

    /// <summary>Looks through the 3 by 3 tiles around searchFromPos for the grip point nearest goalPos (goalPos kept
    /// within reach of attachedPos): on a solid tile's face that opens onto free space, on a beam, or anywhere on a
    /// background wall when behindWalls is set; then hunts it. With none in reach the limb goes on as it was.
    /// Tile offsets equal to forbiddenXDirs or forbiddenYDirs are skipped.</summary>
    public void FindGrip(Room room, Vector2 attachedPos, Vector2 searchFromPos, float maximumRadiusFromAttachedPos, Vector2 goalPos, int forbiddenXDirs, int forbiddenYDirs, bool behindWalls)
    {
        if (!Custom.DistLess(attachedPos, goalPos, maximumRadiusFromAttachedPos))
            goalPos = attachedPos + Custom.DirVec(attachedPos, goalPos) * maximumRadiusFromAttachedPos;
        float tx = Mathf.Floor(searchFromPos.x / 20f), ty = Mathf.Floor(searchFromPos.y / 20f);
        Vector2 best = default;
        float bestDist = float.MaxValue;
        for (int x = -1; x <= 1; x++)
        {
            for (int y = -1; y <= 1; y++)
            {
                if (x == forbiddenXDirs || y == forbiddenYDirs) continue;
                Vector2 mid = new Vector2((tx + x) * 20f + 10f, (ty + y) * 20f + 10f);
                Room.Tile tile = room.GetTile(mid);
                Vector2 inTile = new Vector2(Mathf.Clamp(goalPos.x, mid.x - 10f, mid.x + 10f), Mathf.Clamp(goalPos.y, mid.y - 10f, mid.y + 10f));
                if (tile.Solid)
                {
                    foreach (IntVector2 d in Custom.fourDirections)
                    {
                        // Only faces that open onto a free tile can be gripped.
                        if (room.GetTile(mid + d.ToVector2() * 20f).Solid) continue;
                        Consider(d.x != 0 ? new Vector2(mid.x + d.x * 10f, inTile.y) : new Vector2(inTile.x, mid.y + d.y * 10f));
                    }
                }
                else if (behindWalls && tile.wallbehind) Consider(inTile);
                else
                {
                    if (tile.verticalBeam) Consider(new Vector2(mid.x, inTile.y));
                    if (tile.horizontalBeam) Consider(new Vector2(inTile.x, mid.y));
                }
            }
        }
        if (bestDist == float.MaxValue) return;
        absoluteHuntPos = best;
        mode = Mode.HuntAbsolutePosition;

        void Consider(Vector2 p)
        {
            float dist = Vector2.Distance(p, goalPos);
            if (dist < bestDist && Custom.DistLess(p, attachedPos, maximumRadiusFromAttachedPos)) { bestDist = dist; best = p; }
        }
    }
}

namespace DevInterface
{
    public class RoomAttractivenessPanel
    {
        public class Category : ExtEnum<Category>
        {
            public Category(string value, bool register = false) : base(value, register) { }
            public static readonly Category All = new Category("All", true);
            public static readonly Category LikesOutside = new Category("LikesOutside", true);
            public static readonly Category LikesWater = new Category("LikesWater", true);
            public static readonly Category Swimming = new Category("Swimming", true);
        }
    }
}
