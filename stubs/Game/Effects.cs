// Stand-in for the game's room effects: LightSource (and the explosion's fading light), CosmeticSprite
// and the short-lived particles the plug-in adds to rooms (Spark, ShockWave, ExplosionSpikes, AirBubble,
// WaterDrip). Each moves by its velocity, lives a number of ticks computed from its inputs and then
// destroys itself; none draws anything.
using RWCustom;
using UnityEngine;

/// <summary>A light in a room. setPos, setRad and setAlpha are applied on its next update; a light that
/// requires upkeep dies on any update where stayAlive was not set since the last one.</summary>
public class LightSource : UpdatableAndDeletable
{
    public Vector2 pos;
    public Vector2? setPos;
    public float? setRad, setAlpha;
    public float rad, alpha = 1f;
    public bool requireUpKeep, stayAlive, submersible;
    public float affectedByPaletteDarkness = 1f;
    public UpdatableAndDeletable tiedToObject;

    public LightSource(Vector2 initPos, bool environmentalLight, Color color, UpdatableAndDeletable tiedToObject)
    {
        pos = initPos;
        this.tiedToObject = tiedToObject;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (setPos.HasValue) { pos = setPos.Value; setPos = null; }
        if (setRad.HasValue) { rad = setRad.Value; setRad = null; }
        if (setAlpha.HasValue) { alpha = setAlpha.Value; setAlpha = null; }
        if (requireUpKeep)
        {
            if (!stayAlive) Destroy();
            stayAlive = false;
        }
        if (tiedToObject != null && (tiedToObject.slatedForDeletetion || tiedToObject.room != room)) Destroy();
    }
}

public class Explosion
{
    /// <summary>A light whose alpha fades to nothing over lifeTime ticks.</summary>
    public class ExplosionLight : LightSource
    {
        public float life = 1f;
        public int lifeTime;
        private readonly float startAlpha;

        public ExplosionLight(Vector2 pos, float rad, float alpha, int lifeTime, Color lightColor) : base(pos, false, lightColor, null)
        {
            this.rad = rad;
            this.alpha = alpha;
            startAlpha = alpha;
            this.lifeTime = Mathf.Max(1, lifeTime);
        }

        public override void Update(bool eu)
        {
            base.Update(eu);
            life -= 1f / lifeTime;
            alpha = startAlpha * Mathf.Max(0f, life);
            if (life <= 0f) Destroy();
        }
    }
}

/// <summary>A particle that moves by its velocity each tick.</summary>
public abstract class CosmeticSprite : UpdatableAndDeletable
{
    public Vector2 pos, vel;

    public override void Update(bool eu)
    {
        pos += vel;
        base.Update(eu);
    }
}

/// <summary>A falling spark that lives between its two life times (picked at random) or until it hits terrain.</summary>
public class Spark : CosmeticSprite
{
    public float life = 1f, lifeTime;

    public Spark(Vector2 pos, Vector2 vel, Color color, GraphicsModule lizard, int standardLifeTime, int exceptionalLifeTime)
    {
        this.pos = pos;
        this.vel = vel;
        lifeTime = Mathf.Max(1f, Mathf.Lerp(standardLifeTime, exceptionalLifeTime, Random.value));
    }

    public override void Update(bool eu)
    {
        vel.y -= 0.9f;
        vel *= 0.99f;
        base.Update(eu);
        life -= 1f / lifeTime;
        if (life <= 0f || room.GetTile(pos).Solid) Destroy();
    }
}

/// <summary>A ring that grows to its size over lifeTime ticks.</summary>
public class ShockWave : CosmeticSprite
{
    public float life, lifeTime;

    public ShockWave(Vector2 pos, float size, float intensity, int lifeTime, bool highLayer)
    {
        this.pos = pos;
        this.lifeTime = Mathf.Max(1, lifeTime);
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        life += 1f / lifeTime;
        if (life >= 1f) Destroy();
    }
}

/// <summary>A burst of spikes around a point that lasts lifeTime ticks.</summary>
public class ExplosionSpikes : CosmeticSprite
{
    public float lifeTime, time;

    public ExplosionSpikes(Room room, Vector2 pos, int _spikes, float innerRad, float lifeTime, float width, float length, Color color)
    {
        this.pos = pos;
        this.lifeTime = lifeTime;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        time += 1f;
        if (time >= lifeTime) Destroy();
    }
}

/// <summary>A bubble of air that rises through water; it bursts when out of water or when its age reaches 600.</summary>
public class AirBubble : CosmeticSprite
{
    public int age;

    public AirBubble(PhysicalObject source, Vector2 pos, Vector2 vel, bool bottomBubble, bool fakeWaterBubble)
    {
        this.pos = pos;
        this.vel = vel;
    }

    public override void Update(bool eu)
    {
        vel *= 0.9f;
        vel.y += 0.5f;
        base.Update(eu);
        age++;
        if (age >= 600 || !room.PointSubmerged(pos) || room.GetTile(pos).Solid) Destroy();
    }
}

/// <summary>A falling drop of water that vanishes on terrain, in water, or after a random 40 to 80 ticks.</summary>
public class WaterDrip : CosmeticSprite
{
    public int life, lifeTime;

    public WaterDrip(Vector2 pos, Vector2 vel, bool waterColor)
    {
        this.pos = pos;
        this.vel = vel;
        lifeTime = Random.Range(40, 81);
    }

    public override void Update(bool eu)
    {
        vel.y -= 0.9f;
        base.Update(eu);
        life++;
        if (life >= lifeTime || room.GetTile(pos).Solid || room.PointSubmerged(pos)) Destroy();
    }
}
