/*
 * Draws an impact bubble as a single "WaterNut"-shaded sprite, sized by the bubble's radius and
 * inflation and deformed by two wobbles. Update advances a looping ambient squash phase and a
 * damped spring value, Boioioing, which the bubble's own movement nudges each tick and
 * CauseBoioioing kicks from outside. DrawSprites blends both between ticks with timeStacker,
 * widens one axis while narrowing the other, and darkens and fades the sprite by room darkness,
 * light and submersion. ApplyPalette seeds the base color and stores the palette black that
 * RefreshColor blends toward.
 */
using RWCustom;
using UnityEngine;
using Color = UnityEngine.Color;

namespace BubbleWeavers.Objects;

public class ImpactBubbleGraphics : GraphicsModule
{
    public ImpactBubble Obj => owner as ImpactBubble;
    public virtual int BubbleSprite => 0;

    public float lastAmbientSquash;
    /// <summary>
    /// The phase wraps at 2, so sin(phase·π) makes one full cycle; at 0.008333334 per tick a cycle
    /// lasts 240 ticks.
    /// </summary>
    public float AmbientSquash = 0f;//0 - 2
    const float AmbientSquashSpeed = 0.008333334f;
    const float AmbientSquashAmount = 0.07f;

    public float lastBoioioing;
    public float Boioioing = 0f;//-15 - 15
    public float BoioioingSpeed = 0;

    public Color Color => Obj.currentColor;
    public Color blackColor;

    public float darkness;
    public float lastDarkness;
    public ImpactBubbleGraphics(ImpactBubble bbl) : base(bbl, false)
    {
    }
    public override void Update()
    {
        base.Update();
        lastAmbientSquash = AmbientSquash;
        AmbientSquash += AmbientSquashSpeed;
        if (AmbientSquash > 2)
        {
            AmbientSquash -= 2;
        }
        lastBoioioing = Boioioing;
        // A damped spring: with Boioioing 10 and speed 0, speed becomes -0.5 this tick, so next
        // tick Boioioing drops to 9.5 and keeps swinging back toward 0.
        Boioioing += BoioioingSpeed;
        BoioioingSpeed *= 0.85f;
        BoioioingSpeed -= Boioioing / 20;
        Boioioing = Mathf.Clamp(Boioioing, -15f, 15f);
        // Movement also feeds the wobble: each 15 units moved per tick shifts it by 1, leftward
        // raising it and downward lowering it.
        Boioioing += (Obj.Bubble.lastPos.x - Obj.Bubble.pos.x) / 15f;
        Boioioing -= (Obj.Bubble.lastPos.y - Obj.Bubble.pos.y) / 15f;
        Boioioing = Mathf.Clamp(Boioioing, -15f, 15f);
    }
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[1];
        sLeaser.sprites[BubbleSprite] = new FSprite("Futile_White", true)
        {
            shader = rCam.game.rainWorld.Shaders["WaterNut"]
        };
        // The container argument is ignored by the override below, so null is fine here.
        AddToContainer(sLeaser, rCam, null);
        base.InitiateSprites(sLeaser, rCam);
    }
    public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
    {
        // A bubble with no base color gets the midpoint of the palette's two water colors.
        if (Obj.BaseColor == default)
        {
            Obj.BaseColor = Color.Lerp(palette.waterColor1, palette.waterColor2, 0.5f);
        }
        blackColor = palette.blackColor;
        sLeaser.sprites[BubbleSprite].color = Color.Lerp(Obj.BaseColor, blackColor, darkness * 0.5f);
    }
    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        sLeaser.sprites[BubbleSprite].RemoveFromContainer();
        // The sprite is always moved into the "GrabShaders" container, whatever container is
        // passed.
        rCam.ReturnFContainer("GrabShaders").AddChild(sLeaser.sprites[BubbleSprite]);
    }
    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        if (culled)
        {
            return;
        }

        lastDarkness = darkness;
        darkness = rCam.room.Darkness(Obj.Bubble.pos);
        if (darkness > 0.5f)
        {
            // In rooms darker than 0.5, nearby light pulls darkness back toward 0; darkness 0.8
            // with full exposure becomes 0.4.
            darkness = Mathf.Lerp(darkness, 0, rCam.room.LightSourceExposure(Obj.Bubble.pos) * 0.5f);
        }
        // Recoloring only runs when darkness changed or the sprite's color differs from the
        // object's current color.
        if (lastDarkness != darkness || sLeaser.sprites[BubbleSprite].color != Color)
        {
            RefreshColor(sLeaser, rCam);
        }
        sLeaser.sprites[BubbleSprite].isVisible = Obj.Tangible;
        if (!Obj.Tangible)
        {
            return;
        }
        sLeaser.sprites[BubbleSprite].SetPosition(Obj.Bubble.pos - camPos);
        // Full darkness keeps a quarter of the opacity, and submersion from 0.5 to 1 fades it
        // further, down to a quarter when fully underwater.
        sLeaser.sprites[BubbleSprite].alpha = (1 - (darkness * 0.75f)) * Custom.LerpMap(Obj.Submersion, 0.5f, 1f, 1f, 0.25f);
        // A radius of 16 gives a base scale of 2.
        float baseSize = Obj.Bubble.rad / 8f;
        float ambientSquash = Mathf.Lerp(lastAmbientSquash, AmbientSquash, timeStacker);
        ambientSquash = AmbientSquashAmount * Mathf.Sin(ambientSquash * Mathf.PI);
        float boioioing = Mathf.Lerp(lastBoioioing, Boioioing, timeStacker) / 10f;
        float inflation = Obj.inflate;

        // Both wobbles widen X and narrow Y by the same fractions: squash 0.07 and boioioing 0.5
        // give X ×1.07×1.5 and Y ×0.93×0.5.
        sLeaser.sprites[BubbleSprite].scaleX = baseSize * (1 + ambientSquash) * (1 + boioioing) * inflation;
        sLeaser.sprites[BubbleSprite].scaleY = baseSize * (1 - ambientSquash) * (1 - boioioing) * inflation;
    }
    public virtual void RefreshColor(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites[BubbleSprite].color = Color.Lerp(Color, blackColor, darkness * 0.5f);
        // Each refresh while submerged drifts BaseColor toward the water midpoint by 1% times
        // Submersion.
        if (Obj.bblState.colorAffectedByWater && Obj.Submersion > 0)
        {
            Obj.BaseColor = Color.Lerp(
                    Obj.BaseColor,
                    Color.Lerp(rCam.currentPalette.waterColor1, rCam.currentPalette.waterColor2, 0.5f),
                    (0.01f * Obj.Submersion));
        }
    }
    /// <summary>
    /// Impact strength is the vector's length, multiplied by 1 to 3 as the hitting object's mass
    /// goes from 0 to 10; mass 5 doubles it. Any vertical component pushes the wobble up, a purely
    /// horizontal hit pushes it down, and a tenth of the strength goes into its speed.
    /// </summary>
    public virtual void CauseBoioioing(BodyChunk source, Vector2 dirAndMomentum)
    {
        float velocity = dirAndMomentum.magnitude;
        if (source?.owner != null)
        {
            velocity *= Custom.LerpMap(source.owner.TotalMass, 0f, 10f, 1f, 3f);
        }
        if (dirAndMomentum.normalized.y != 0)
        {
            Boioioing += velocity;
            BoioioingSpeed += velocity / 10f;
        }
        else
        {
            Boioioing -= velocity;
            BoioioingSpeed -= velocity / 10f;
        }
        Boioioing = Mathf.Clamp(Boioioing, -15f, 15f);
    }
}
