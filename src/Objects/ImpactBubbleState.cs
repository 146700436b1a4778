/*
 * Holds an impact bubble's size, growth settings, behavior flags and color, and turns them into
 * and back from a string of <cB>key<cC>value entries. The constructor rolls a maximum radius
 * between 12 and 20, starts the bubble at full size, derives a grow rate from that size and marks
 * the state dead. ToString writes the known fields first through BubbleBaseSaveString, then
 * appends every pair left in unrecognizedSaveStrings. LoadFromString reads the known keys back and
 * removes each of them from unrecognizedSaveStrings, so a later ToString doesn't write them a
 * second time. Keys missing from the save leave the constructor's rolled values or the field
 * defaults in place.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace BubbleWeavers.Objects;
public class ImpactBubbleState : CreatureState
{
    public float MaxRadius;
    public float radius;

    public bool canGrow = false;
    public bool detachAfterGrowing = false;
    public float BaseGrowRate;

    public bool reinflatable = false;
    public bool sapphiric = false;
    public bool damaging = false;
    public bool bounces = false;
    public bool floats = false;
    public bool cold = false;
    
    public bool voided = false;
    public bool colorAffectedByWater = false;

    public Color color = default;

    public ImpactBubbleState(AbstractCreature bubble) : base(bubble)
    {
        MaxRadius = UnityEngine.Random.Range(12f, 20f);
        radius = MaxRadius;
        // Bigger bubbles grow more slowly: MaxRadius 16 gives 0.025 / 16^0.8 ≈ 0.025 / 9.19 ≈
        // 0.0027.
        BaseGrowRate = 0.025f / Mathf.Pow(MaxRadius, 0.8f);
        // Die() is called from the constructor, so every new state starts dead before any save
        // data is loaded.
        Die();
    }

    public override string ToString()
    {
        string output = BubbleBaseSaveString();

        // Extra pairs use the same separators, so LoadFromString can read them back alongside the
        // known keys.
        foreach (var KVpair in unrecognizedSaveStrings)
        {
            output += "<cB>" + KVpair.Key + "<cC>" + KVpair.Value;
        }
        return output;
    }

    public virtual string BubbleBaseSaveString()
    {
        // Entries take the form <cB>key<cC>value. Flags carry an empty value, and their presence
        // alone sets them when loading.
        string output = "<cB>maxRad<cC>" + MaxRadius;
        output += "<cB>Rad<cC>" + radius;
        if (canGrow)
            output += "<cB>canGrow<cC>;";
        if (detachAfterGrowing)
            output += "<cB>dechAfGrow<cC>;";
        // A zero or negative grow rate isn't written, so loading then keeps the rate derived when
        // the state was built.
        if (BaseGrowRate > 0)
            output += "<cB>growRate<cC>" + BaseGrowRate;
        if (reinflatable)
            output += "<cB>reinfl<cC>;";
        if (sapphiric)
            output += "<cB>saph<cC>;";
        if (damaging)
            output += "<cB>dmgs<cC>;";
        if (bounces)
            output += "<cB>bounces<cC>;";
        if (floats)
            output += "<cB>floats<cC>;";
        if (cold)
            output += "<cB>cold<cC>;";
        if (voided)
            output += "<cB>voided<cC>;";
        if (colorAffectedByWater)
            output += "<cB>colAffByWater<cC>;";
        // Only red, green and blue are saved; alpha isn't, so a loaded color keeps the alpha of
        // the default color.
        if (color != default)
        {
            output += "<cB>R<cC>" + color.r;
            output += "<cB>G<cC>" + color.g;
            output += "<cB>B<cC>" + color.b;
        }
        return output;
    }
    public override void LoadFromString(string[] saveData)
    {
        base.LoadFromString(saveData);
        for (int i = 0; i < saveData.Length; i++)
        {
            // Each entry is split on <cC>, with the key in the first part and the value, if any,
            // in the second.
            string[] dataPair = Regex.Split(saveData[i], "<cC>");
            switch (dataPair[0])
            {
                case "maxRad":
                    // A value that fails to parse leaves the field unchanged. Loading maxRad
                    // doesn't recompute BaseGrowRate, which is restored from its own key.
                    if (float.TryParse(dataPair[1], out float maxRad))
                        MaxRadius = maxRad;
                    break;
                case "Rad":
                    if (float.TryParse(dataPair[1], out float rad))
                        radius = rad;
                    break;
                case "canGrow":
                    // Flags are set by the key's presence alone and their value is ignored; a flag
                    // that is absent keeps its false initializer.
                    canGrow = true;
                    break;
                case "dechAfGrow":
                    detachAfterGrowing = true;
                    break;
                case "growRate":
                    if (float.TryParse(dataPair[1], out float growRate))
                        BaseGrowRate = growRate;
                    break;
                case "reinfl":
                    reinflatable = true;
                    break;
                case "saph":
                    sapphiric = true;
                    break;
                case "dmgs":
                    damaging = true;
                    break;
                case "bounces":
                    bounces = true;
                    break;
                case "floats":
                    floats = true;
                    break;
                case "cold":
                    cold = true;
                    break;
                case "voided":
                    voided = true;
                    break;
                case "colAffByWater":
                    colorAffectedByWater = true;
                    break;
                case "R":
                    if (float.TryParse(dataPair[1], out float red))
                        color.r = red;
                    break;
                case "G":
                    if (float.TryParse(dataPair[1], out float green))
                        color.g = green;
                    break;
                case "B":
                    if (float.TryParse(dataPair[1], out float blue))
                        color.b = blue;
                    break;
            }
        }
        // Every key handled above is removed here, which keeps ToString from writing it twice.
        unrecognizedSaveStrings.Remove("maxRad");
        unrecognizedSaveStrings.Remove("Rad");
        unrecognizedSaveStrings.Remove("canGrow");
        unrecognizedSaveStrings.Remove("dechAfGrow");
        unrecognizedSaveStrings.Remove("growRate");
        unrecognizedSaveStrings.Remove("reinfl");
        unrecognizedSaveStrings.Remove("saph");
        unrecognizedSaveStrings.Remove("dmgs");
        unrecognizedSaveStrings.Remove("bounces");
        unrecognizedSaveStrings.Remove("floats");
        unrecognizedSaveStrings.Remove("cold");
        unrecognizedSaveStrings.Remove("voided");
        unrecognizedSaveStrings.Remove("colAffByWater");
        unrecognizedSaveStrings.Remove("R");
        unrecognizedSaveStrings.Remove("G");
        unrecognizedSaveStrings.Remove("B");
    }
}
