/*
 * Decides a forge upgrade's result before InventoryGui.DoCrafting runs, then steers and finishes
 * the craft. Prefix rolls an outcome from the item's potential and records it in ForgeContext. For
 * the duration of the call it overwrites the upgrader resource's chances and, on failures, the
 * station's fail effects. Postfix plays a replacement failure effect, refunds materials and shows
 * a custom message. Postfix and Finalizer both put the saved fields back.
 */
using HarmonyLib;
using System;
using UnityEngine;

namespace WiresForgeOfPotentialRework
{
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class ForgeCraftPatch
    {
        [HarmonyPrefix]
        private static void Prefix(Recipe ___m_craftRecipe, ItemDrop.ItemData ___m_craftUpgradeItem)
        {
            // Cleared first so stale state from an earlier call never leaks in; every early return
            // below leaves Active false and vanilla crafting untouched.
            ForgeContext.Clear();

            Player player = Player.m_localPlayer;
            if (player == null || ___m_craftRecipe == null || ___m_craftUpgradeItem == null)
            {
                return;
            }

            CraftingStation station = player.GetCurrentCraftingStation();
            if (station == null || !station.m_upgrader)
            {
                return;
            }

            ItemDrop.ItemData resource = null;
            foreach (Piece.Requirement req in ___m_craftRecipe.m_resources)
            {
                if (req != null && req.m_upgraderResource && req.m_resItem != null)
                {
                    resource = req.m_resItem.m_itemData;
                    break;
                }
            }
            if (resource == null || resource.m_shared == null)
            {
                return;
            }

            // Potential is how far quality already exceeds the recipe item's max quality, never
            // below zero: max 4 and current 7 give 3. A max quality under 1 counts as 1.
            int cap = Mathf.Max(1, ___m_craftRecipe.m_item.m_itemData.m_shared.m_maxQuality);
            int current = ___m_craftUpgradeItem.m_quality;
            int potential = Mathf.Max(0, current - cap);

            float winChance = ForgeRules.GetWinChance(potential);
            ForgeOutcome outcome;
            int target;
            int delta;
            float refund = 0f;

            // A win adds 1 level. With a 20% roll it becomes a jackpot of 2, and each further 20%
            // roll adds one more, up to 5; so 80% of wins give +1 and 16% give +2.
            if (UnityEngine.Random.value < winChance)
            {
                int baseGain = 1;
                if (UnityEngine.Random.value < 0.2f)
                {
                    baseGain = 2;
                    while (baseGain < 5 &&
                           UnityEngine.Random.value < 0.2f)
                    {
                        baseGain++;
                    }
                }

                target = current + baseGain;
                delta = baseGain;
                outcome = baseGain == 1 ? ForgeOutcome.Success : ForgeOutcome.Jackpot;
            }
            else if (potential <= 5)
            {
                // A failed roll at potential 0 through 5 leaves quality as it is and refunds 35%
                // of the materials.
                target = current;
                delta = 0;
                outcome = ForgeOutcome.Ignore;
                refund = 0.35f;
            }
            else if (ForgeRules.BreakRiskActive(potential) &&
                     UnityEngine.Random.value < 0.5f)
            {
                // Reached only from potential 8 (BreakRiskActive) after a second 50% roll; a break
                // refunds nothing.
                target = 0;
                delta = 0;
                outcome = ForgeOutcome.Break;
                refund = 0f;
            }
            else
            {
                // The remaining failures drop one level, not below the cap, and refund 15%: cap 4
                // and quality 11 give target 10 and delta -1.
                target = Mathf.Max(cap, current - 1);
                delta = target - current;
                outcome = ForgeOutcome.Loss;
                refund = 0.15f;
            }

            ForgeContext.Active = true;
            ForgeContext.Player = player;
            ForgeContext.OriginalItem = ___m_craftUpgradeItem;
            ForgeContext.UpgraderResource = resource;
            ForgeContext.Recipe = ___m_craftRecipe;
            ForgeContext.OriginalPosition = ___m_craftUpgradeItem.m_gridPos;
            ForgeContext.CraftedPrefabName = ___m_craftRecipe.m_item.gameObject.name;
            ForgeContext.SharedItemName = ___m_craftUpgradeItem.m_shared.m_name;
            ForgeContext.OriginalQuality = current;
            // Always one above the current level, whatever was rolled; the message patch builds
            // vanilla strings from it.
            ForgeContext.AttemptedQuality = current + 1;
            ForgeContext.TargetQuality = target;
            ForgeContext.Delta = delta;
            ForgeContext.Outcome = outcome;
            ForgeContext.RefundFraction = refund;
            ForgeContext.OldUpgradeChance = resource.m_shared.m_upgradeChance;
            ForgeContext.OldBreakChance = resource.m_shared.m_breakChance;
            ForgeContext.Station = station;

            // Refunds list each non-upgrader requirement at its amount for level current + 1;
            // RefundFraction scales these later.
            foreach (Piece.Requirement req in ___m_craftRecipe.m_resources)
            {
                if (req == null || req.m_upgraderResource || req.m_resItem == null)
                {
                    continue;
                }

                int amount = req.GetAmount(current + 1);
                if (amount > 0)
                {
                    ForgeContext.Refunds.Add(new RefundEntry
                    {
                        Item = req.m_resItem,
                        Amount = amount
                    });
                }
            }

            // The outcome is already chosen. These chance values outside 0 to 1 stay on the shared
            // item data only until they are restored. Break sets the break chance to 2, and other
            // failures set both chances to -1.
            if (outcome == ForgeOutcome.Success || outcome == ForgeOutcome.Jackpot)
            {
                resource.m_shared.m_upgradeChance = 2f;
                resource.m_shared.m_breakChance = -1f;
            }
            else
            {
                // The station's fail effects are swapped for an empty list; PlaySafeFailureEffect
                // plays the saved ones afterwards.
                ForgeContext.OldFailEffects = station.m_craftItemDoneFailEffects;
                station.m_craftItemDoneFailEffects = new EffectList();
                resource.m_shared.m_upgradeChance = -1f;
                resource.m_shared.m_breakChance =
                    outcome == ForgeOutcome.Break ? 2f : -1f;
            }
        }

        [HarmonyPostfix]
        private static void Postfix()
        {
            if (!ForgeContext.Active)
            {
                return;
            }

            try
            {
                Player player = ForgeContext.Player;
                // If the original item is still in the inventory, nothing is played, refunded or
                // shown, though the finally block still restores and clears.
                if (player == null ||
                    ForgeContext.OriginalItem == null ||
                    player.GetInventory().ContainsItem(ForgeContext.OriginalItem))
                {
                    return;
                }

                if (ForgeContext.Outcome == ForgeOutcome.Ignore ||
                    ForgeContext.Outcome == ForgeOutcome.Loss ||
                    ForgeContext.Outcome == ForgeOutcome.Break)
                {
                    PlaySafeFailureEffect(player);
                }

                if (ForgeContext.RefundFraction > 0f)
                {
                    ReturnMaterials(player);
                }

                ShowResult(player);
            }
            finally
            {
                // Runs on every exit from the try, including the early return, so the forced
                // chances are put back.
                ForgeContext.RestoreChanceFields();
                ForgeContext.Clear();
            }
        }

        /// <summary>
        /// Harmony runs this even when DoCrafting throws. It cleans up and returns the exception
        /// unchanged so that it still propagates.
        /// </summary>
        [HarmonyFinalizer]
        private static Exception Finalizer(Exception __exception)
        {
            if (__exception != null && ForgeContext.Active)
            {
                ForgeContext.RestoreChanceFields();
                ForgeContext.Clear();
            }
            return __exception;
        }

        /// <summary>
        /// Replays the saved fail effects at the player's position. It then disables and destroys
        /// every IProjectile component in the spawned objects and their children, inactive ones
        /// included.
        /// </summary>
        private static void PlaySafeFailureEffect(Player player)
        {
            if (player == null || ForgeContext.OldFailEffects == null)
            {
                return;
            }

            foreach (GameObject effect in ForgeContext.OldFailEffects.Create(
                player.transform.position, Quaternion.identity, null, 1f))
            {
                if (effect == null)
                {
                    continue;
                }
                foreach (MonoBehaviour component in
                         effect.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (component is IProjectile)
                    {
                        component.enabled = false;
                        UnityEngine.Object.Destroy(component);
                    }
                }
            }
        }

        /// <summary>
        /// Each amount is rounded up: 10 units at 35% is 3.5, so 4 come back, and at 15% it is 1.5,
        /// so 2. Items keep the requirement item's quality and variant.
        /// </summary>
        private static void ReturnMaterials(Player player)
        {
            Inventory inventory = player.GetInventory();
            long playerId = player.GetPlayerID();
            string playerName = player.GetPlayerName();

            for (int i = 0; i < ForgeContext.Refunds.Count; i++)
            {
                RefundEntry entry = ForgeContext.Refunds[i];
                int amount = Mathf.CeilToInt(entry.Amount * ForgeContext.RefundFraction);
                if (amount <= 0 || entry.Item == null || entry.Item.m_itemData == null)
                {
                    continue;
                }

                inventory.AddItem(
                    entry.Item.gameObject.name,
                    amount,
                    entry.Item.m_itemData.m_quality,
                    entry.Item.m_itemData.m_variant,
                    playerId,
                    playerName);
            }
        }

        /// <summary>
        /// Only Jackpot, Ignore and Loss get a custom message; Success and Break rely on the
        /// vanilla texts the message patch lets through. These run while Active is still true, but
        /// they match no vanilla text, so they pass.
        /// </summary>
        private static void ShowResult(Player player)
        {
            string name = Localization.instance != null
                ? Localization.instance.Localize(ForgeContext.SharedItemName)
                : ForgeContext.SharedItemName;

            switch (ForgeContext.Outcome)
            {
                case ForgeOutcome.Jackpot:
                    player.Message(
                        MessageHud.MessageType.Center,
                        "JACKPOT! " + name + " gained +" + ForgeContext.Delta +
                        " quality (Q" + ForgeContext.TargetQuality + ").");
                    break;

                case ForgeOutcome.Ignore:
                    player.Message(
                        MessageHud.MessageType.Center,
                        "Refinement had no effect on " + name +
                        " (Q" + ForgeContext.OriginalQuality + ").");
                    break;

                case ForgeOutcome.Loss:
                {
                    int lost = -ForgeContext.Delta;
                    player.Message(
                        MessageHud.MessageType.Center,
                        name + " lost " + lost + " Potential level" +
                        (lost == 1 ? "" : "s") +
                        " (Q" + ForgeContext.TargetQuality + ").");
                    break;
                }
            }
        }
    }
}
