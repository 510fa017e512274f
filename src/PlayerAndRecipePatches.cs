/*
 * Harmony patches that clamp creature levels when they are set and strip broken entries from
 * recipe and piece lists before the game reads them. A recipe is dropped when it, its item, its
 * item data or its shared data is null. A piece-table entry is dropped when it is null or lacks a
 * Piece component. Each list is mutated in place, so the removals persist in ObjectDB and the
 * piece tables. Every patch catches its own exceptions.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace PelriZo
{
    [HarmonyPatch(typeof(Character), "SetLevel")]
    public static class Patch_Character_SetLevel
    {
        /// <summary>
        /// Adjusts the incoming level by ref, so SetLevel stores the adjusted value. It uses the
        /// same rules as ProgressionRules.DetermineLevel_Postfix: a gated biome gives 1, otherwise
        /// the level is capped. Exceptions are swallowed here without any logging.
        /// </summary>
        public static void Prefix(Character __instance, ref int level)
        {
            try
            {
                if (__instance == null || __instance.IsPlayer() || __instance.IsTamed()) return;

                if (!ProgressionRules.IsBiomeBossDefeated(__instance))
                {
                    level = 1;
                    return;
                }

                int maxLevel = ProgressionRules.GetMaxAllowedLevel();
                if (level > maxLevel)
                {
                    level = maxLevel;
                }
            }
            catch (Exception)
            {
            }
        }
    }

    // Clean any null or empty pieces from PieceTables and broken entries from recipe lists
    [HarmonyPatch(typeof(Player), "UpdateKnownRecipesList")]
    public static class Patch_Player_UpdateKnownRecipesList
    {
        /// <summary>
        /// Before known recipes are rebuilt, cleans the global recipe list and then each piece
        /// table in the player's inventory. The GetAllPieceTables call here also runs the
        /// Patch_Inventory_GetAllPieceTables postfix, so the loop below filters tables that postfix
        /// has already filtered.
        /// </summary>
        public static void Prefix(Player __instance)
        {
            try
            {
                if (ObjectDB.instance != null && ObjectDB.instance.m_recipes != null)
                {
                    ObjectDB.instance.m_recipes.RemoveAll(r => r == null || r.m_item == null || r.m_item.m_itemData == null || r.m_item.m_itemData.m_shared == null);
                }

                if (__instance != null)
                {
                    Inventory inv = __instance.GetInventory();
                    if (inv != null)
                    {
                        var tables = new List<PieceTable>();
                        inv.GetAllPieceTables(tables);
                        for (int i = 0; i < tables.Count; i++)
                        {
                            PieceTable pt = tables[i];
                            if (pt != null && pt.m_pieces != null)
                            {
                                pt.m_pieces.RemoveAll(p => p == null || p.GetComponent<Piece>() == null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[MelteNoFixes] Error in UpdateKnownRecipesList prefix: " + e);
            }
        }
    }

    /// <summary>
    /// The explicit argument types select the four-parameter UpdateAvailable overload. The prefix
    /// filters the table's own piece list just before availability is computed from it.
    /// </summary>
    [HarmonyPatch(typeof(PieceTable), "UpdateAvailable", new Type[] { typeof(HashSet<string>), typeof(Player), typeof(bool), typeof(bool) })]
    public static class Patch_PieceTable_UpdateAvailable
    {
        public static void Prefix(PieceTable __instance)
        {
            try
            {
                if (__instance != null && __instance.m_pieces != null)
                {
                    __instance.m_pieces.RemoveAll(p => p == null || p.GetComponent<Piece>() == null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[MelteNoFixes] Error in PieceTable.UpdateAvailable prefix: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(Inventory), "GetAllPieceTables")]
    public static class Patch_Inventory_GetAllPieceTables
    {
        /// <summary>
        /// Harmony binds tables by parameter name to the list the original fills, so entries are
        /// removed after the inventory has added its tables.
        /// </summary>
        public static void Postfix(List<PieceTable> tables)
        {
            try
            {
                if (tables == null) return;
                for (int i = 0; i < tables.Count; i++)
                {
                    PieceTable pt = tables[i];
                    if (pt != null && pt.m_pieces != null)
                    {
                        pt.m_pieces.RemoveAll(p => p == null || p.GetComponent<Piece>() == null);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[MelteNoFixes] Error in GetAllPieceTables postfix: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    public static class Patch_ObjectDB_Awake
    {
        public static void Postfix(ObjectDB __instance)
        {
            CleanObjectDB(__instance);
        }

        /// <summary>
        /// Shared by the Awake and CopyOtherDB postfixes, so both ways of filling the database end
        /// with the same recipe filter.
        /// </summary>
        public static void CleanObjectDB(ObjectDB db)
        {
            try
            {
                if (db != null && db.m_recipes != null)
                {
                    db.m_recipes.RemoveAll(r => r == null || r.m_item == null || r.m_item.m_itemData == null || r.m_item.m_itemData.m_shared == null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[MelteNoFixes] Error in CleanObjectDB: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
    public static class Patch_ObjectDB_CopyOtherDB
    {
        public static void Postfix(ObjectDB __instance)
        {
            Patch_ObjectDB_Awake.CleanObjectDB(__instance);
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "UpdateRecipeList", new Type[] { typeof(List<Recipe>) })]
    public static class Patch_InventoryGui_UpdateRecipeList
    {
        // Filters the list handed to the UI in place. The ref parameter is never reassigned, so
        // the caller's list loses the same entries.
        public static void Prefix(ref List<Recipe> recipes)
        {
            try
            {
                if (recipes != null)
                {
                    recipes.RemoveAll(r => r == null || r.m_item == null || r.m_item.m_itemData == null || r.m_item.m_itemData.m_shared == null);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[MelteNoFixes] Error filtering recipes for UI: " + e);
            }
        }
    }
}
