/*
 * Outcome kinds and odds shared by crafting and the status text.
 */
using UnityEngine;

namespace WiresForgeOfPotentialRework
{
    internal enum ForgeOutcome
    {
        None,
        Success,
        Jackpot,
        Ignore,
        Loss,
        Break
    }

    internal static class ForgeRules
    {
        internal static float GetWinChance(int potential)
        {
            if (potential <= 0)
            {
                return 0.90f;
            }

            // Each potential level takes 5% off 100%, floored at 65%: potential 3 gives 85%, and 7
            // or more gives 65%.
            return Mathf.Max(0.65f, 1f - (0.05f * potential));
        }

        internal static bool BreakRiskActive(int potential)
        {
            return potential >= 8;
        }
    }
}
