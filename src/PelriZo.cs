/*
 * Adjusts loaded game objects through Harmony postfixes and one prefix. Inventory loads are
 * followed by a pass that fills in missing drop prefabs by looking items up in ObjectDB. Taming
 * time, breeding settings and monster sleep distance are clamped or overwritten after each
 * component's Awake. Natural spawns are skipped when enough wild creatures are already nearby.
 * SmelterHelper holds the shared repair routines; the patches keep no state of their own.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace PelriZo
{
    // =========================================================================
    // --- SMELTER FIX: Patches ---
    // =========================================================================

    [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage) })]
    public static class Patch_Inventory_Load_Prefabs1
    {
        // Runs after the single-argument Load has filled the inventory, so every restored item is
        // visible to the prefab repair.
        public static void Postfix(Inventory __instance)
        {
            SmelterHelper.FixInventoryPrefabs(__instance);
        }
    }

    /// <summary>
    /// The same repair for the Load overload that also takes a bool, so both load paths are
    /// covered.
    /// </summary>
    [HarmonyPatch(typeof(Inventory), "Load", new Type[] { typeof(ZPackage), typeof(bool) })]
    public static class Patch_Inventory_Load_Prefabs2
    {
        public static void Postfix(Inventory __instance)
        {
            SmelterHelper.FixInventoryPrefabs(__instance);
        }
    }

    /// <summary>
    /// Static helpers that repair conversion lists and item prefab references in place, holding no
    /// state between calls.
    /// </summary>
    public static class SmelterHelper
    {
        public static void CleanSmelter(Smelter s)
        {
            try
            {
                if (s != null && s.m_conversion != null)
                {
                    // Drops every conversion whose input chain is broken at any level, so later
                    // code can read m_from.m_itemData.m_shared without null checks; valid entries
                    // keep their order.
                    s.m_conversion.RemoveAll(conv => conv == null || conv.m_from == null || conv.m_from.m_itemData == null || conv.m_from.m_itemData.m_shared == null);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[MelteNoFixes] Error cleaning Smelter conversions: " + ex);
            }
        }

        public static void CleanCookingStation(CookingStation c)
        {
            try
            {
                if (c != null && c.m_conversion != null)
                {
                    // Applies the same removal rule to cooking station conversions.
                    c.m_conversion.RemoveAll(conv => conv == null || conv.m_from == null || conv.m_from.m_itemData == null || conv.m_from.m_itemData.m_shared == null);
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[MelteNoFixes] Error cleaning CookingStation conversions: " + ex);
            }
        }

        /// <summary>
        /// Repairs the user's own inventory and then every container whose collider lies within 25
        /// units of the user.
        /// </summary>
        public static void PopulateDropPrefabs(Humanoid user)
        {
            try
            {
                // Without ObjectDB no prefab can be resolved, so nothing is touched.
                if (ObjectDB.instance == null) return;
                if (user != null)
                {
                    FixInventoryPrefabs(user.GetInventory());
                    Collider[] colliders = Physics.OverlapSphere(user.transform.position, 25f);
                    for (int i = 0; i < colliders.Length; i++)
                    {
                        // Looks at parents because the collider can sit on a child object of the
                        // container. A container with several colliders in range is repaired more
                        // than once, which has no further effect once its prefabs are set.
                        Container cont = colliders[i].GetComponentInParent<Container>();
                        if (cont != null)
                        {
                            FixInventoryPrefabs(cont.GetInventory());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[MelteNoFixes] Error in PopulateDropPrefabs: " + ex);
            }
        }

        /// <summary>
        /// Fills m_dropPrefab only where it is null, so items that already have a prefab are never
        /// overwritten. Unlike the other helpers it has no try/catch, so any exception reaches the
        /// caller.
        /// </summary>
        public static void FixInventoryPrefabs(Inventory inv)
        {
            if (inv == null || ObjectDB.instance == null) return;
            List<ItemDrop.ItemData> items = inv.GetAllItems();
            if (items == null) return;
            
            for (int i = 0; i < items.Count; i++)
            {
                ItemDrop.ItemData itemData = items[i];
                if (itemData != null && itemData.m_dropPrefab == null && itemData.m_shared != null)
                {
                    GameObject prefab = ObjectDB.instance.GetItemPrefab(itemData.m_shared);
                    // When the direct lookup fails, the fallback scans every ObjectDB item and
                    // compares shared names. The first prefab with an equal m_name wins, so
                    // duplicate names resolve to the earlier entry.
                    if (prefab == null && ObjectDB.instance.m_items != null && !string.IsNullOrEmpty(itemData.m_shared.m_name))
                    {
                        for (int j = 0; j < ObjectDB.instance.m_items.Count; j++)
                        {
                            GameObject candidate = ObjectDB.instance.m_items[j];
                            if (candidate != null)
                            {
                                ItemDrop id = candidate.GetComponent<ItemDrop>();
                                if (id != null && id.m_itemData != null && id.m_itemData.m_shared != null)
                                {
                                    if (id.m_itemData.m_shared.m_name == itemData.m_shared.m_name)
                                    {
                                        prefab = candidate;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // An item with no match keeps its null prefab and is tried again on the next
                    // call.
                    if (prefab != null)
                    {
                        itemData.m_dropPrefab = prefab;
                    }
                }
            }
        }
    }

    // =========================================================================
    // --- TAME FIX: Patches ---
    // =========================================================================

    [HarmonyPatch(typeof(Tameable), "Awake")]
    public static class Patch_Tameable_Awake
    {
        public static void Postfix(Tameable __instance)
        {
            if (__instance != null)
            {
                // Only lowers the value: 900 becomes 600, while 300 stays 300.
                if (__instance.m_tamingTime > 600f)
                {
                    __instance.m_tamingTime = 600f;
                }
            }
        }
    }

    // =========================================================================
    // --- BREED FIX: Patches ---
    // =========================================================================

    [HarmonyPatch(typeof(Procreation), "Awake")]
    public static class Patch_Procreation_Awake
    {
        public static void Postfix(Procreation __instance)
        {
            if (__instance != null)
            {
                // Pregnancy duration and creature cap are overwritten on every instance, whatever
                // the prefab set. The check range is only raised to a floor of 20.
                __instance.m_pregnancyDuration = 120f;
                __instance.m_maxCreatures = 10;
                if (__instance.m_totalCheckRange < 20f)
                {
                    __instance.m_totalCheckRange = 20f;
                }
            }
        }
    }

    // =========================================================================
    // --- SPAWN FIX: Patches ---
    // =========================================================================

    [HarmonyPatch(typeof(SpawnSystem), "Spawn")]
    public static class Patch_SpawnSystem_Spawn
    {
        /// <summary>
        /// Returning false makes Harmony skip the original Spawn; returning true lets it run.
        /// </summary>
        public static bool Prefix(SpawnSystem.SpawnData critter, Vector3 spawnPoint, bool eventSpawner)
        {
            try
            {
                // Event spawns always go ahead and are never counted against the cap.
                if (eventSpawner) return true;
                // Squared distances avoid a square root per character; 45 units compares as 2025.
                float rangeSq = 45f * 45f;
                int count = 0;
                List<Character> chars = Character.GetAllCharacters();
                if (chars != null)
                {
                    for (int i = 0; i < chars.Count; i++)
                    {
                        Character c = chars[i];
                        // Only living, untamed non-players count, so players and tamed animals
                        // never block a spawn.
                        if (c != null && !c.IsPlayer() && !c.IsTamed() && !c.IsDead())
                        {
                            if ((c.transform.position - spawnPoint).sqrMagnitude <= rangeSq)
                            {
                                count++;
                                // The scan stops at the tenth counted creature within range. With
                                // nine nearby the spawn still happens.
                                if (count >= 10)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when fewer than ten were found, or after any exception was swallowed, so a
            // failure never blocks spawning.
            return true;
        }
    }

    // =========================================================================
    // --- SLEEP FIX: Patches ---
    // =========================================================================

    [HarmonyPatch(typeof(MonsterAI), "Awake")]
    public static class Patch_MonsterAI_Awake
    {
        public static void Postfix(MonsterAI __instance)
        {
            if (__instance != null)
            {
                // Only raises the distance to a floor of 35 and leaves larger values alone.
                if (__instance.m_fallAsleepDistance < 35f)
                {
                    __instance.m_fallAsleepDistance = 35f;
                }
            }
        }
    }
}
