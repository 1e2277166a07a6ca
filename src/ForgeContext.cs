/*
 * Holds the state of one forge attempt as static fields shared by the Harmony patches.
 * ForgeCraftPatch's Prefix clears it, fills it and sets Active. While Active, the AddItem, Message
 * and Postfix patches read the rolled outcome from it. Postfix or Finalizer then restores the
 * patched chance and effect fields and clears it. Only one attempt can be tracked at a time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WiresForgeOfPotentialRework
{
    internal static class ForgeContext
    {
        /// <summary>
        /// Gate for every other patch; true only between a qualifying Prefix and the cleanup after
        /// DoCrafting.
        /// </summary>
        internal static bool Active;
        internal static Player Player;
        internal static ItemDrop.ItemData OriginalItem;
        internal static ItemDrop.ItemData UpgraderResource;
        internal static Recipe Recipe;
        internal static Vector2i OriginalPosition;
        internal static readonly List<RefundEntry> Refunds = new List<RefundEntry>();
        internal static string CraftedPrefabName;
        internal static string SharedItemName;
        internal static int OriginalQuality;
        internal static int AttemptedQuality;
        internal static int TargetQuality;
        internal static int Delta;
        internal static ForgeOutcome Outcome;
        internal static float RefundFraction;
        internal static float OldUpgradeChance;
        internal static float OldBreakChance;
        internal static CraftingStation Station;
        internal static EffectList OldFailEffects;

        /// <summary>
        /// Resets to the idle state. OriginalPosition and the two saved chances are not reset; they
        /// are only read while Active.
        /// </summary>
        internal static void Clear()
        {
            Active = false;
            Player = null;
            OriginalItem = null;
            UpgraderResource = null;
            Recipe = null;
            CraftedPrefabName = null;
            SharedItemName = null;
            OriginalQuality = 0;
            AttemptedQuality = 0;
            TargetQuality = 0;
            Delta = 0;
            Outcome = ForgeOutcome.None;
            RefundFraction = 0f;
            Station = null;
            OldFailEffects = null;
            Refunds.Clear();
        }

        internal static void RestoreChanceFields()
        {
            if (UpgraderResource == null || UpgraderResource.m_shared == null)
            {
                return;
            }

            UpgraderResource.m_shared.m_upgradeChance = OldUpgradeChance;
            UpgraderResource.m_shared.m_breakChance = OldBreakChance;
            if (Station != null && OldFailEffects != null)
            {
                Station.m_craftItemDoneFailEffects = OldFailEffects;
            }
        }
    }
}
