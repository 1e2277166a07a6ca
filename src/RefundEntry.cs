/*
 * One material refund: the requirement item and its full amount.
 */
namespace WiresForgeOfPotentialRework
{
    internal sealed class RefundEntry
    {
        internal ItemDrop Item;
        internal int Amount;
    }
}
