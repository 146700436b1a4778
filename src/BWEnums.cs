using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using RWCustom;
using MoreSlugcats;

namespace BubbleWeavers
{
    public static class BWEnums
    {
        public static void Unregister()
        {
            UnregisterEnums(typeof(CreatureType));
            UnregisterEnums(typeof(SandboxUnlocks));
            UnregisterEnums(typeof(Communities));
        }

        /// <summary>
        /// Reflects over the public static fields of the given holder class and only touches those
        /// whose type derives from ExtEnumBase.
        /// </summary>
        public static void UnregisterEnums(System.Type type)
        {
            // Store the (field, ext enum value) pairs for each field - where the value isn't null, plus it being an ExtEnumBase as expected - that way in the end I can remove potential fields that are null
            var fields =
                    from extEnum in type.GetFields(BindingFlags.Static | BindingFlags.Public)
                    where extEnum.FieldType.IsSubclassOf(typeof(ExtEnumBase))
                    select new
                    {
                        extEnum,
                        obj = extEnum.GetValue(null),
                    } into b
                    where b.obj != null
                    select (b.extEnum, b.obj);
            foreach ((FieldInfo f, object obj) in fields)
            {
                // Each value is unregistered before its field is nulled, so a second call finds
                // nothing left to unregister and does nothing.
                obj.GetType().GetMethod("Unregister").Invoke(obj, null);
                f.SetValue(null, null);
            }
        }

        /// <summary>
        /// The true second argument registers each entry as it is constructed, which happens when
        /// the class is first touched; unload reverses it through UnregisterEnums.
        /// </summary>
        public static class CreatureType
        {
            public static CreatureTemplate.Type BubbleWeaver = new CreatureTemplate.Type("BubbleWeaver", true);
            public static CreatureTemplate.Type SapphiricWeaver = new CreatureTemplate.Type("SapphiricWeaver", true);
            public static CreatureTemplate.Type ImpactBubble = new CreatureTemplate.Type("ImpactBubble", true);
        }

        public static class SandboxUnlocks
        {
            public static MultiplayerUnlocks.SandboxUnlockID BubbleWeaver = new MultiplayerUnlocks.SandboxUnlockID("BubbleWeaver", true);
            public static MultiplayerUnlocks.SandboxUnlockID SapphiricWeaver = new MultiplayerUnlocks.SandboxUnlockID("SapphiricWeaver", true);
        }

        /// <summary>
        /// Not readonly, so that unregistering can null this field like the others.
        /// </summary>
        public static class Communities
        {
            public static CreatureCommunities.CommunityID BubbleWeavers = new CreatureCommunities.CommunityID("BubbleWeavers", true);
        }
    }
}
