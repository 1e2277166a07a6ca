/*
 * Overrides item quality during an active forge attempt. A call to this AddItem overload gets
 * TargetQuality in place of its requested quality when its prefab name equals the crafted prefab
 * and its grid position equals the upgraded item's original cell. All other calls pass through
 * unchanged.
 */
using HarmonyLib;
using UnityEngine;

namespace WiresForgeOfPotentialRework
{
    [HarmonyPatch(
        typeof(Inventory),
        nameof(Inventory.AddItem),
        new System.Type[]
        {
            typeof(string), typeof(int), typeof(int), typeof(int),
            typeof(long), typeof(string), typeof(Vector2i),
            typeof(bool), typeof(bool), typeof(bool)
        })]
    internal static class ForgeReturnedItemQualityPatch
    {
        [HarmonyPrefix]
        private static void Prefix(string name, ref int quality, Vector2i position)
        {
            if (!ForgeContext.Active ||
                name != ForgeContext.CraftedPrefabName ||
                position.x != ForgeContext.OriginalPosition.x ||
                position.y != ForgeContext.OriginalPosition.y)
            {
                return;
            }

            quality = ForgeContext.TargetQuality;
        }
    }
}
