/*
 * Decides how the sapphiric weaver regards objects. Creatures get a dynamic relationship; other
 * items start from a per-type table in the weaver's params, are adjusted by their state, and the
 * current focus gift becomes food when its relationship maps to the food tracker.
 */
using System;
using System.Linq;
using BubbleWeavers.Trackers;
using static Tracker;

namespace BubbleWeavers.Creatures;

public partial class SapphiricWeaverAI : WeaverAI
{
    public override CreatureTemplate.Relationship ObjectRelationship(AbstractPhysicalObject absObj, Tracker.CreatureRepresentation ctrRep = null, ItemTracker.ItemRepresentation itemRep = null)
    {
        // A null object yields a zero-intensity DoesntTrack relationship.
        if (absObj is null)
            return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.DoesntTrack, 0f);

        if (absObj is AbstractCreature absCrit)
            return DynamicRelationship(absCrit);

        CreatureTemplate.Relationship rel = Weaver.Params.AI_ItemRelationships[absObj.type.Index];

        if (absObj is BubbleGrass.AbstractBubbleGrass absGrass && absObj.type == AbstractPhysicalObject.AbstractObjectType.BubbleGrass)
        {
            rel.intensity = 0.8f;
            // Grass with oxygen left is a toy; spent grass is eaten.
            rel.type = absGrass.oxygenLeft > 0f ? CreatureTemplate.Relationship.Type.PlaysWith : CreatureTemplate.Relationship.Type.Eats;
        }

        else if (absObj is SporePlant.AbstractSporePlant absPlant && absObj.type == AbstractPhysicalObject.AbstractObjectType.SporePlant)
        {
            rel.intensity = 0.7f;
            // A used or pacified spore plant is eaten; a live one is antagonized.
            rel.type = absPlant.used || absPlant.pacified ? CreatureTemplate.Relationship.Type.Eats : CreatureTemplate.Relationship.Type.Antagonizes;
        }

        else if (absObj is WaterNut.AbstractWaterNut absNut && absObj.type == AbstractPhysicalObject.AbstractObjectType.WaterNut)
        {
            rel.intensity = 0.9f;
            // A swollen nut is eaten; an unswollen one is played with.
            rel.type = absNut.swollen ? CreatureTemplate.Relationship.Type.Eats : CreatureTemplate.Relationship.Type.PlaysWith;
        }

        else if (absObj is DataPearl.AbstractDataPearl absPearl && absPearl.dataPearlType == DataPearl.AbstractDataPearl.DataPearlType.Misc && itemRep is not null
            && itemRep.age < 800)
        {
            // Misc pearls are toys only while their item representation is younger than 800.
            rel = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.PlaysWith, 0.5f);
        }

        if (absObj == FocusGift && ((ITrackItemRelationships)this).ModuleToTrackItemRelationship(rel) is ItemFoodTracker)
        {
            rel.type = CreatureTemplate.Relationship.Type.Eats;
            // The boost is capped at 2, so 0.9 becomes 1.3 while 1.8 becomes 2.
            rel.intensity = UnityEngine.Mathf.Min(2f, rel.intensity + 0.4f);
        }

        return rel;
    }
}
