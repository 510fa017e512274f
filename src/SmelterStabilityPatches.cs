/*
 * Prefixes and postfixes that pass smelters, cooking stations and fireplaces to SmelterHelper
 * before the game handles ore, fuel or cooking input. The Awake postfixes call the clean methods
 * once per instance, and the interaction prefixes repeat the call on every interaction.
 * Interaction prefixes carry Priority.First, so Harmony runs them ahead of lower-priority prefixes
 * on the same methods.
 */
using HarmonyLib;

namespace PelriZo
{
    [HarmonyPatch(typeof(Smelter), "Awake")]
    public static class Patch_Smelter_Awake
    {
        public static void Postfix(Smelter __instance)
        {
            SmelterHelper.CleanSmelter(__instance);
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnAddOre")]
    public static class Patch_Smelter_OnAddOre
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(Smelter __instance, Humanoid user)
        {
            SmelterHelper.CleanSmelter(__instance);
            SmelterHelper.PopulateDropPrefabs(user);
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnHoverAddOre")]
    public static class Patch_Smelter_OnHoverAddOre
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(Smelter __instance)
        {
            SmelterHelper.CleanSmelter(__instance);
            // Hover callbacks receive no user, so the local player is passed instead; when there
            // is none, only the station is cleaned.
            if (Player.m_localPlayer != null)
            {
                SmelterHelper.PopulateDropPrefabs(Player.m_localPlayer);
            }
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnAddFuel")]
    public static class Patch_Smelter_OnAddFuel
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(Smelter __instance, Humanoid user)
        {
            SmelterHelper.CleanSmelter(__instance);
            SmelterHelper.PopulateDropPrefabs(user);
        }
    }

    [HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
    public static class Patch_Smelter_OnHoverAddFuel
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(Smelter __instance)
        {
            SmelterHelper.CleanSmelter(__instance);
            if (Player.m_localPlayer != null)
            {
                SmelterHelper.PopulateDropPrefabs(Player.m_localPlayer);
            }
        }
    }

    [HarmonyPatch(typeof(CookingStation), "Awake")]
    public static class Patch_CookingStation_Awake
    {
        public static void Postfix(CookingStation __instance)
        {
            SmelterHelper.CleanCookingStation(__instance);
        }
    }

    [HarmonyPatch(typeof(CookingStation), "OnAddFuelSwitch")]
    public static class Patch_CookingStation_OnAddFuelSwitch
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(CookingStation __instance, Humanoid user)
        {
            SmelterHelper.CleanCookingStation(__instance);
            SmelterHelper.PopulateDropPrefabs(user);
        }
    }

    [HarmonyPatch(typeof(CookingStation), "FindCookableItem")]
    public static class Patch_CookingStation_FindCookableItem
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(CookingStation __instance, Inventory inventory)
        {
            SmelterHelper.CleanCookingStation(__instance);
            // This method receives an inventory rather than a user, so the inventory being
            // searched is what gets passed on.
            SmelterHelper.FixInventoryPrefabs(inventory);
        }
    }

    [HarmonyPatch(typeof(Fireplace), "Interact")]
    public static class Patch_Fireplace_Interact
    {
        [HarmonyPriority(Priority.First)]
        public static void Prefix(Fireplace __instance, Humanoid user)
        {
            // Fireplace interactions only populate the user's drop prefabs; no station cleaning
            // happens on this path.
            SmelterHelper.PopulateDropPrefabs(user);
        }
    }
}
