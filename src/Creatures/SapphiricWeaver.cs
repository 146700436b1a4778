/*
 * Implements a weaver variant whose colours, bleed-out, jump effects, spitting and damage handling
 * differ from the base Weaver. SetColors picks body, accent and default bubble colours at random
 * around fixed HSL targets, chosen by the Winterized and Voided flags. Violence turns water damage
 * into healing, and BleedoutUpdate uses that same health value to roll deaths and stuns. Shield
 * size drives visibility, jump sound pitch and particle count. Leaving a shortcut with an active
 * shield and prey in view fires a short volley of bubbles.
 */
namespace BubbleWeavers.Creatures;
using System.Linq;
using RWCustom;
using UnityEngine;

public class SapphiricWeaver : Weaver
{
    /// <summary>
    /// At shield size 0 this is 1.5. At full shield it drops to 0.75 out of water and to -0.5 when
    /// fully submerged, because Lerp clamps its factor to 0..1.
    /// </summary>
    public override float VisibilityBonus => Mathf.Lerp(1.5f, 0.75f - 1.25f * Submersion, Shield_FinalSize);
    public override float ComfyWeightLimit => TotalMass * 2;
    public SapphiricWeaver(AbstractCreature absSW, World world) : base(absSW, world) { }
    /// <summary>
    /// Every path through this method sets BodyColor, AccentColor and DefaultBubbleColor.
    /// </summary>
    public override void SetColors()
    {
        HSLColor c;
        // Both flags together get their own palette and return early, so the code below never
        // overwrites these colours.
        if (Winterized && Voided)
        {
            HSLColor channelColor = new HSLColor(Custom.WrappedRandomVariation(0.7222222f, 0.055555556f, 0.33f), Random.Range(0.5f, 0.6f), Custom.ClampedRandomVariation(0.4f, 0.05f, 0.25f));
            c = new HSLColor(channelColor.hue - 0.055555556f, channelColor.saturation / 2f, Random.Range(0.45f, 0.55f));
            BodyColor = channelColor.rgb;
            AccentColor = c.rgb;
            DefaultBubbleColor = new HSLColor(Custom.WrappedRandomVariation(0.3611111f, 0.055555556f, 0.3f), Random.Range(0.45f, 0.55f), Random.Range(0.45f, 0.55f)).rgb;
            return;
        }
        HSLColor bodyHsl;
        if (!Winterized)
            bodyHsl = new HSLColor(Custom.WrappedRandomVariation(0.5277778f, 0.055555556f, 0.33f), Custom.ClampedRandomVariation(0.75f, 0.15f, 0.25f), Custom.ClampedRandomVariation(0.35f, 0.05f, 0.25f));
        else
            bodyHsl = new HSLColor(Custom.WrappedRandomVariation(0.5555556f, 0.11111111f, 0.3f), Custom.ClampedRandomVariation(0.7f, 0.1f, 0.33f), Custom.ClampedRandomVariation(0.45f, 0.05f, 0.3f));
        // The accent is derived from the body: its hue is 0.083 lower, and its saturation and
        // lightness are each 0.1 higher.
        c = new HSLColor(bodyHsl.hue - 0.0833333343f, bodyHsl.saturation + 0.1f, bodyHsl.lightness + 0.1f);
        if (!Voided) // |Normal colors|
        {
            BodyColor = bodyHsl.rgb;
            // One weaver in four gets an adjusted accent, and the else belongs to the inner if.
            // Unwinterized, lightness only falls when it is below 0.35: at 0.32 InverseLerp gives
            // 0.6, so lightness drops by 0.075. Winterized, lightness rises by up to 0.125, and
            // cubing the random value skews that toward small gains.
            if (Random.value < 0.25f)
                if (!Winterized)
                    c.lightness -= Mathf.InverseLerp(0.35f, 0.3f, c.lightness) * 0.125f;
                else
                    c.lightness += 0.125f * Mathf.Pow(Random.value, 3f);
            AccentColor = c.rgb;
        }
        else // |Void Weaver colors|
        {
            BodyColor = RainWorld.SaturatedGold * 0.2f;
            AccentColor = RainWorld.SaturatedGold;
        }
        // Bubbles take the accent colour in both the normal and the void branch.
        DefaultBubbleColor = AccentColor;
    }
    public override void InitiateGraphicsModule()
    {
        // An existing graphics module is kept, but it is reset on every call.
        graphicsModule ??= new WeaverGraphics(this);
        graphicsModule.Reset();
    }
    public override void BleedoutUpdate()
    {
        // Death needs negative health. The chance per call is roughly -health times 0.01, for
        // example 0.005 at health -0.5.
        if (BWState.health < 0 && Random.value < -BWState.health && Random.value < 0.01f)
            Die();
        // Stuns need health below 0.3. The bound is 27 minus 20×health, clamped to 0..10, so
        // health 0.2 gives an exclusive bound of 23. The nested Random.Range skews durations
        // toward short stuns.
        if (Random.value * 0.3f > BWState.health && Random.value < 0.1f)
            Stun(Random.Range(1, Random.Range(1, 27 - Custom.IntClamp((int)(20f * BWState.health), 0, 10))));
    }
    public override void Jump(Vector2 jumpDir, float soundVol)
    {
        base.Jump(jumpDir, soundVol);
        // Pitch falls from 1.5 to 0.75 as the shield grows.
        room.PlaySound(SoundID.Swollen_Water_Nut_Terrain_Impact, Bubble, false, 0.75f, 1.5f - 0.75f * Shield_FinalSize);
        if (room.BeingViewed)
        {
            // There are 3–4 particles with no shield and 8–10 at full size. No particles are made
            // when the room is not being viewed.
            for (int particles = (int)Mathf.Lerp(Random.Range(3, 5), Random.Range(8, 11), Shield_FinalSize); particles > 0; particles--)
            {
                Vector2 pos = Bubble.pos + Custom.RNV() * Bubble.rad * Random.value * 0.4f;
                // Vector2 times Vector2 multiplies per component, so the spray follows the jump
                // direction scaled by head velocity, plus random scatter.
                Vector2 vel = jumpDir * Head.vel * 0.6f + Custom.RNV() * Head.vel * 0.2f;
                // A particle becomes a bubble if its next position is under water, and a water
                // drop otherwise.
                if (room.PointSubmerged(pos + vel))
                    EmitBubble(pos, vel.magnitude * Random.Range(0.7f, 1.3f));
                else
                    WaterDrop(pos, vel);
            }
        }
    }
    /// <summary>
    /// Every spit fires two more bubbles than were requested.
    /// </summary>
    public override void InitiateSpit(int BubblesToSpit, BodyChunk targetChunk) => base.InitiateSpit(BubblesToSpit + 2, targetChunk);
    public override void Violence(BodyChunk source, Vector2? dirAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
    {
        float HealAmount = 0;
        // Water hits heal instead of hurting. Damage and stun bonus are zeroed before the base
        // call, and the original damage is kept as the heal amount.
        if (type == Creature.DamageType.Water)
        {
            HealAmount = damage;
            damage = 0;
            stunBonus = 0;
        }
        base.Violence(source, dirAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
        // The heal is divided by the template's base and water resistances, and health is capped
        // at 1. For example, damage 2 with resistances 2 and 4 adds 0.25.
        if (HealAmount != 0)
            BWState.health = Mathf.Min(1, BWState.health + HealAmount / Template.baseDamageResistance / Template.damageRestistances[type.Index, 0]);
    }
    public override void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
    {
        base.SpitOutOfShortCut(pos, newRoom, spitOutAllSticks);
        // A volley needs an active shield, consciousness, an AI and visible prey.
        if (!shield_Active || !Consious || AI == null || !AI.PreyVisual(0))
            return;
        Vector2 exitDir = Custom.IntVector2ToVector2(newRoom.ShorcutEntranceHoleDirection(pos));
        // The weaver fires two or three shots along the exit direction with random jitter. Before
        // each shot, it checks that the shield still covers one shot's drain.
        for (int shots = Random.Range(2, 4); shots > 0; shots--)
            if (shield_Amount >= Params.Bubbles_ShieldDrainPerShot)
                SpitBubble(exitDir * 5f + Custom.RNV(), 1f);
    }
}
