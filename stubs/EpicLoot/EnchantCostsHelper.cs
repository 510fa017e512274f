// Stand-in for the EpicLoot mod, not the mod itself: the cost of re-augmenting an item, worked out
// from the item and the slot.
using System.Collections.Generic;

namespace EpicLoot.Crafting
{
    public static class EnchantCostsHelper
    {
        /// <summary>
        /// Coins that grow with the slot, and one more of the item itself.
        /// </summary>
        public static List<KeyValuePair<string, int>> GetReAugmentCost(ItemDrop.ItemData item, int augmentIndex) =>
            new List<KeyValuePair<string, int>>
            {
                new KeyValuePair<string, int>("Coins", 50 * (augmentIndex + 1)),
                new KeyValuePair<string, int>(item.m_shared.m_name, 1)
            };
    }
}
