/*
 * Rewrites the recipe panel's craft-type text after InventoryGui.UpdateRecipe while the local
 * player is at an upgrader station. It reads the selected item from the private m_selectedRecipe
 * field by reflection. It then computes potential and odds with ForgeRules and shows a label, the
 * success and failure percentages and the failure consequence.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace WiresForgeOfPotentialRework
{
    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipe")]
    internal static class ForgeStatusTextPatch
    {
        /// <summary>
        /// Resolved once when the type initializes; if either lookup finds nothing, Postfix leaves
        /// the text alone.
        /// </summary>
        private static readonly FieldInfo SelectedRecipeField =
            AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
        private static readonly PropertyInfo SelectedItemProperty =
            SelectedRecipeField != null
                ? SelectedRecipeField.FieldType.GetProperty(
                    "ItemData",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                : null;

        [HarmonyPostfix]
        private static void Postfix(InventoryGui __instance)
        {
            Player player = Player.m_localPlayer;
            if (__instance == null || player == null || __instance.m_itemCraftType == null)
            {
                return;
            }

            CraftingStation station = player.GetCurrentCraftingStation();
            if (station == null || !station.m_upgrader ||
                SelectedRecipeField == null || SelectedItemProperty == null)
            {
                return;
            }

            object selected = SelectedRecipeField.GetValue(__instance);
            ItemDrop.ItemData item = SelectedItemProperty.GetValue(selected, null) as ItemDrop.ItemData;
            if (item == null || item.m_shared == null)
            {
                return;
            }

            // Uses the selected item's own max quality: quality 10 over max 4 is potential 6,
            // giving 70% success and 30% failure.
            int maxQuality = Mathf.Max(1, item.m_shared.m_maxQuality);
            int potential = Mathf.Max(0, item.m_quality - maxQuality);
            float success = ForgeRules.GetWinChance(potential);
            float failure = 1f - success;

            string consequence;
            // These three texts mirror the failure branches in ForgeCraftPatch.Prefix (no effect
            // up to potential 5, break risk from 8, loss otherwise), and the jackpot note mirrors
            // its 20% roll; change them together.
            if (potential <= 5)
            {
                consequence = "Fail: No effect + 35% materials back";
            }
            else if (ForgeRules.BreakRiskActive(potential))
            {
                consequence = "On failure: 50% lose 1 Potential + 15% materials back  |  50% item destroyed";
            }
            else
            {
                consequence = "Fail: Lose 1 Potential + 15% materials back";
            }

            string label = potential == 0
                ? "First refinement"
                : "Potential +" + potential;

            __instance.m_itemCraftType.gameObject.SetActive(true);
            __instance.m_itemCraftType.text =
                "<color=orange><b>" + label + "</b></color>  |  Success <color=yellow>" +
                (success * 100f).ToString("0.#") + "%</color>  |  Failure " +
                (failure * 100f).ToString("0.#") + "%\n" + consequence +
                "  |  Jackpot: 20% of successes";
        }
    }
}
