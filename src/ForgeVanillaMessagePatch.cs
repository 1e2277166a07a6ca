/*
 * Filters centre-screen messages during a forge attempt so the vanilla upgrader texts match the
 * rolled outcome.
 */
using HarmonyLib;

namespace WiresForgeOfPotentialRework
{
    [HarmonyPatch(typeof(Player), "Message")]
    internal static class ForgeVanillaMessagePatch
    {
        [HarmonyPrefix]
        private static bool Prefix(MessageHud.MessageType type, string msg)
        {
            if (!ForgeContext.Active ||
                type != MessageHud.MessageType.Center ||
                Localization.instance == null)
            {
                return true;
            }

            // The vanilla texts are rebuilt with the same arguments so they can be compared
            // exactly. From quality 7, AttemptedQuality is 8, so success uses 8, failed uses 6 and
            // broken uses 7.
            string success = Localization.instance.Localize(
                "$msg_upgrader_success",
                ForgeContext.SharedItemName,
                ForgeContext.AttemptedQuality.ToString());
            string failed = Localization.instance.Localize(
                "$msg_upgrader_failed",
                ForgeContext.SharedItemName,
                (ForgeContext.AttemptedQuality - 2).ToString());
            string broken = Localization.instance.Localize(
                "$msg_upgrader_broke",
                ForgeContext.SharedItemName,
                (ForgeContext.AttemptedQuality - 1).ToString());

            // Returning false skips Player.Message. Success text shows only for plain Success,
            // broken only for Break, failed never, and everything else passes.
            if (msg == success)
            {
                return ForgeContext.Outcome == ForgeOutcome.Success;
            }
            if (msg == broken)
            {
                return ForgeContext.Outcome == ForgeOutcome.Break;
            }
            return msg != failed;
        }
    }
}
