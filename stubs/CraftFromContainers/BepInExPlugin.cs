// Stand-in for the CraftFromContainers mod, not the mod itself: its plugin patches the game so that a
// smelter, cooking station or fireplace takes what the user lacks from containers nearby. Its prefixes
// throw on a broken entry, as nothing in them checks for one.
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace CraftFromContainers
{
    [BepInPlugin("aedenthorn.CraftFromContainers", "Craft From Containers", "1.0.0")]
    public class BepInExPlugin : BaseUnityPlugin
    {
        public static float m_range = 20f;

        private void Awake()
        {
            new Harmony("aedenthorn.CraftFromContainers").PatchAll(typeof(BepInExPlugin).Assembly);
            Logger.LogInfo("Patched smelters, cooking stations and fireplaces");
        }

        /// <summary>
        /// Moves one item of that name from a container near the position into the inventory, unless
        /// the inventory holds one already. Returns whether the inventory holds one now.
        /// </summary>
        private static bool Pull(Vector3 position, Inventory inventory, string name)
        {
            if (inventory.GetItem(name) != null) return true;
            foreach (Collider collider in Physics.OverlapSphere(position, m_range))
            {
                ItemDrop.ItemData item = collider.GetComponentInParent<Container>()?.GetInventory().RemoveItem(name);
                if (item == null) continue;
                inventory.AddItem(item);
                return true;
            }
            return false;
        }

        [HarmonyPatch(typeof(Smelter), "OnAddOre")]
        private static class Smelter_OnAddOre_Patch
        {
            private static void Prefix(Smelter __instance, Humanoid user) =>
                __instance.m_conversion.Any(c => Pull(__instance.transform.position, user.GetInventory(), c.m_from.m_itemData.m_shared.m_name));
        }

        [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
        private static class Smelter_OnAddFuel_Patch
        {
            private static void Prefix(Smelter __instance, Humanoid user) =>
                Pull(__instance.transform.position, user.GetInventory(), __instance.m_fuelItem.m_itemData.m_shared.m_name);
        }

        [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
        private static class CookingStation_OnAddFuelSwitch_Patch
        {
            private static void Prefix(CookingStation __instance, Humanoid user) =>
                Pull(__instance.transform.position, user.GetInventory(), __instance.m_fuelItem.m_itemData.m_shared.m_name);
        }

        [HarmonyPatch(typeof(CookingStation), "FindCookableItem")]
        private static class CookingStation_FindCookableItem_Patch
        {
            private static void Prefix(CookingStation __instance, Inventory inventory) =>
                __instance.m_conversion.Any(c => Pull(__instance.transform.position, inventory, c.m_from.m_itemData.m_shared.m_name));
        }

        [HarmonyPatch(typeof(Fireplace), "Interact")]
        private static class Fireplace_Interact_Patch
        {
            private static void Prefix(Fireplace __instance, Humanoid user) =>
                Pull(__instance.transform.position, user.GetInventory(), __instance.m_fuelItem.m_itemData.m_shared.m_name);
        }
    }
}
