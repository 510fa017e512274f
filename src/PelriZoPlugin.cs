/*
 * Registers this plugin's Harmony patches at startup and adds runtime patches against three other
 * plugin assemblies, which it finds by name among the loaded assemblies. If an assembly, type or
 * method is absent, that patch is skipped without error. ProgressionRules holds the shared level
 * policy: a creature in a biome whose boss global key is not set stays at level 1 and has its
 * modifiers suppressed. Otherwise its level is capped by how many of seven boss keys are set. The
 * reflection-based level patches and Patch_Character_SetLevel all call into ProgressionRules,
 * while the re-augment cost prefix and the exception finalizer stand alone.
 */
using System;
using System.Reflection;
using System.Collections;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace PelriZo
{
    /// <summary>
    /// The two soft dependencies make BepInEx load those plugins before this one when they are
    /// installed, so their assemblies are already in the AppDomain when Awake scans for them.
    /// </summary>
    [BepInPlugin("com.melteno.qolfixes", "MelteNo QoL Fixes", "1.0.4")]
    [BepInDependency("MidnightsFX.StarLevelSystem", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("aedenthorn.CraftFromContainers", BepInDependency.DependencyFlags.SoftDependency)]
    public class MelteNoFixesPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// PatchAll first applies every attribute-declared patch class in this assembly, and the
        /// three helpers then add reflection-based patches. Each helper catches its own exceptions,
        /// so one missing or changed target does not block the others. An exception from the
        /// Harmony constructor or PatchAll jumps to the outer catch and skips all three helpers.
        /// </summary>
        private void Awake()
        {
            Logger.LogInfo("[MelteNoFixes] Plugin loaded, applying QoL, UI, Smelter stability, and Star Progression patches...");

            try
            {
                // The Harmony instance id equals the plugin GUID, so every patch this plugin adds
                // is registered under that one owner id.
                var harmony = new Harmony("com.melteno.qolfixes");
                harmony.PatchAll(typeof(MelteNoFixesPlugin).Assembly);
                AttachCfcFinalizers(harmony);
                PatchEpicLootCoins(harmony);
                PatchStarLevelProgression(harmony);
                Logger.LogInfo("[MelteNoFixes] Successfully applied all stability and progression patches!");
            }
            catch (Exception ex)
            {
                Logger.LogError("[MelteNoFixes] Error applying patches: " + ex);
            }
        }

        /// <summary>
        /// Finds the assembly whose simple name is StarLevelSystem and attaches ProgressionRules
        /// hooks to its level and modifier methods. Every type and method lookup is null-checked,
        /// so a renamed member is skipped and the remaining patches still go on. A missing assembly
        /// leaves everything untouched.
        /// </summary>
        private void PatchStarLevelProgression(Harmony harmony)
        {
            try
            {
                Assembly slsAssembly = null;
                // Only assemblies already loaded at this point are seen; one loaded later would
                // not be patched by this scan.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == "StarLevelSystem")
                    {
                        slsAssembly = asm;
                        break;
                    }
                }

                if (slsAssembly != null)
                {
                    Type levelSelectionType = slsAssembly.GetType("StarLevelSystem.modules.LevelSystem.LevelSelection");
                    if (levelSelectionType != null)
                    {
                        // Several overloads may share the name DetermineLevel, so all static
                        // methods are scanned and each one with exactly seven parameters gets the
                        // postfix. The Instance flag is not included, so instance methods are
                        // never considered.
                        MethodInfo[] methods = levelSelectionType.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
                        foreach (var m in methods)
                        {
                            if (m.Name == "DetermineLevel" && m.GetParameters().Length == 7)
                            {
                                // Harmony binds postfix arguments by parameter name, so the target
                                // must declare a parameter called character and return int for
                                // __result to bind.
                                harmony.Patch(m, postfix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "DetermineLevel_Postfix")));
                                Logger.LogInfo("[MelteNoFixes] Patched SLS DetermineLevel (7 params)");
                            }
                        }

                        // GetMaxCreatureLevel gets the same clamping as DetermineLevel, so the
                        // rolled level and the reported cap follow the same rule.
                        MethodInfo maxLevelMethod = AccessTools.Method(levelSelectionType, "GetMaxCreatureLevel");
                        if (maxLevelMethod != null)
                        {
                            harmony.Patch(maxLevelMethod, postfix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "GetMaxCreatureLevel_Postfix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS GetMaxCreatureLevel");
                        }
                    }

                    Type modifiersType = slsAssembly.GetType("StarLevelSystem.modules.Modifiers.CreatureModifiers");
                    if (modifiersType != null)
                    {
                        MethodInfo selectMethod = AccessTools.Method(modifiersType, "SelectModifiersForCreature");
                        if (selectMethod != null)
                        {
                            // This postfix empties the collection SelectModifiersForCreature
                            // returns, and the SetupModifiers prefix below empties the collection
                            // passed into setup. Both act only when the value is an IDictionary.
                            harmony.Patch(selectMethod, postfix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "SelectModifiersForCreature_Postfix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS SelectModifiersForCreature");
                        }

                        MethodInfo setupMethod = AccessTools.Method(modifiersType, "SetupModifiers");
                        if (setupMethod != null)
                        {
                            harmony.Patch(setupMethod, prefix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "SetupModifiers_Prefix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS SetupModifiers");
                        }

                        MethodInfo addMethod = AccessTools.Method(modifiersType, "AddCreatureModifier");
                        if (addMethod != null)
                        {
                            // AddCreatureModifier and TryRollEvolutionModifier get prefixes that
                            // can skip the original and force a false result.
                            harmony.Patch(addMethod, prefix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "AddCreatureModifier_Prefix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS AddCreatureModifier");
                        }

                        MethodInfo tryEvolMethod = AccessTools.Method(modifiersType, "TryRollEvolutionModifier");
                        if (tryEvolMethod != null)
                        {
                            harmony.Patch(tryEvolMethod, prefix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "TryRollEvolutionModifier_Prefix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS TryRollEvolutionModifier");
                        }

                        MethodInfo runOnceMethod = AccessTools.Method(modifiersType, "RunOnceModifier");
                        if (runOnceMethod != null)
                        {
                            // RunOnceModifier and StartupModifier share one prefix, which only
                            // decides whether the original runs and writes no result.
                            harmony.Patch(runOnceMethod, prefix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "ModifierExecution_Prefix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS RunOnceModifier");
                        }

                        MethodInfo startupMethod = AccessTools.Method(modifiersType, "StartupModifier");
                        if (startupMethod != null)
                        {
                            harmony.Patch(startupMethod, prefix: new HarmonyMethod(AccessTools.Method(typeof(ProgressionRules), "ModifierExecution_Prefix")));
                            Logger.LogInfo("[MelteNoFixes] Patched SLS StartupModifier");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("[MelteNoFixes] Error patching SLS progression: " + ex);
            }
        }

        /// <summary>
        /// Looks up EnchantCostsHelper.GetReAugmentCost in the assembly named EpicLoot and puts
        /// ZeroReAugmentCostPrefix in front of it. Failures are logged as warnings carrying only
        /// the exception message, not the stack trace.
        /// </summary>
        private void PatchEpicLootCoins(Harmony harmony)
        {
            try
            {
                Assembly elAssembly = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == "EpicLoot")
                    {
                        elAssembly = asm;
                        break;
                    }
                }

                if (elAssembly != null)
                {
                    Type helperType = elAssembly.GetType("EpicLoot.Crafting.EnchantCostsHelper");
                    if (helperType != null)
                    {
                        MethodInfo getReAugmentCostMethod = AccessTools.Method(helperType, "GetReAugmentCost");
                        MethodInfo prefixMethod = AccessTools.Method(typeof(MelteNoFixesPlugin), nameof(ZeroReAugmentCostPrefix));

                        if (getReAugmentCostMethod != null && prefixMethod != null)
                        {
                            harmony.Patch(getReAugmentCostMethod, prefix: new HarmonyMethod(prefixMethod));
                            Logger.LogInfo("[MelteNoFixes] Patched EpicLoot GetReAugmentCost to 0 cost!");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[MelteNoFixes] Could not patch EpicLoot GetReAugmentCost: " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony binds __result to the original's return value. Returning false skips the
        /// original, so every call hands null back to its caller in place of a computed cost.
        /// </summary>
        public static bool ZeroReAugmentCostPrefix(ref object __result)
        {
            __result = null;
            return false;
        }

        /// <summary>
        /// Attaches CfcSafetyFinalizer to the Prefix methods of five nested patch classes in the
        /// CraftFromContainers assembly, so exceptions thrown inside those prefixes are suppressed
        /// instead of escaping the patched call. A class or Prefix method that is not found is
        /// skipped individually, and the loop continues with the rest.
        /// </summary>
        private void AttachCfcFinalizers(Harmony harmony)
        {
            try
            {
                Assembly cfcAssembly = null;
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == "CraftFromContainers")
                    {
                        cfcAssembly = asm;
                        break;
                    }
                }

                if (cfcAssembly != null)
                {
                    // Nested types are named Outer+Inner, the form Assembly.GetType expects for a
                    // nested class.
                    string[] patchTypes = new string[]
                    {
                        "CraftFromContainers.BepInExPlugin+Smelter_OnAddOre_Patch",
                        "CraftFromContainers.BepInExPlugin+Smelter_OnAddFuel_Patch",
                        "CraftFromContainers.BepInExPlugin+CookingStation_OnAddFuelSwitch_Patch",
                        "CraftFromContainers.BepInExPlugin+CookingStation_FindCookableItem_Patch",
                        "CraftFromContainers.BepInExPlugin+Fireplace_Interact_Patch"
                    };

                    // Resolved once before the loop; if it were null, the check inside the loop
                    // would skip every type.
                    MethodInfo finalizerMethod = AccessTools.Method(typeof(MelteNoFixesPlugin), nameof(CfcSafetyFinalizer));

                    foreach (var patchTypeName in patchTypes)
                    {
                        Type patchType = cfcAssembly.GetType(patchTypeName);
                        if (patchType != null)
                        {
                            MethodInfo prefix = AccessTools.Method(patchType, "Prefix");
                            if (prefix != null && finalizerMethod != null)
                            {
                                harmony.Patch(prefix, finalizer: new HarmonyMethod(finalizerMethod));
                                Logger.LogInfo("[MelteNoFixes] Attached safety finalizer to " + patchTypeName);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning("[MelteNoFixes] Note on CFC finalizer attachment: " + ex.Message);
            }
        }

        /// <summary>
        /// Harmony passes any exception thrown by the patched method as __exception, which is null
        /// on success. Returning null tells Harmony to suppress it. Only the message is logged, and
        /// a run without an exception logs nothing.
        /// </summary>
        public static Exception CfcSafetyFinalizer(Exception __exception)
        {
            if (__exception != null)
            {
                Debug.LogWarning("[MelteNoFixes] Safely caught and suppressed exception in CraftFromContainers: " + __exception.Message);
            }
            return null;
        }
    }

    /// <summary>
    /// Level rules shared by the reflection patches and Patch_Character_SetLevel. Every hook leaves
    /// players, tamed creatures and null characters unchanged. A missing ZoneSystem makes every
    /// boss count as defeated.
    /// </summary>
    public static class ProgressionRules
    {
        /// <summary>
        /// The keys counted by GetMaxAllowedLevel. Only how many are set matters, not their order.
        /// </summary>
        private static readonly string[] BossGlobalKeys = new string[]
        {
            "defeated_eikthyr",
            "defeated_gdking",
            "defeated_bonemass",
            "defeated_dragon",
            "defeated_goblinking",
            "defeated_queen",
            "defeated_fader"
        };

        /// <summary>
        /// Each set key adds two stars to a base of two, capped at ten, and the level is stars plus
        /// one. With no keys set, the result is min(10, 2) + 1 = 3. Three keys give min(10, 8) + 1
        /// = 9. Four or more keys reach the cap of 11. With no ZoneSystem it returns 3, the same as
        /// no kills.
        /// </summary>
        public static int GetMaxAllowedLevel()
        {
            if (ZoneSystem.instance == null) return 3;
            int defeatedCount = 0;
            for (int i = 0; i < BossGlobalKeys.Length; i++)
            {
                if (ZoneSystem.instance.GetGlobalKey(BossGlobalKeys[i]))
                {
                    defeatedCount++;
                }
            }
            int stars = Math.Min(10, 2 + (defeatedCount * 2));
            return stars + 1;
        }

        /// <summary>
        /// A boss is judged by its own defeat key or, failing that, by substrings of its lowercased
        /// prefab name, and a boss that matches no name counts as defeated. Any other creature is
        /// judged by the boss of its biome, taken from its position when no biome is passed. A null
        /// character or ZoneSystem returns true, so callers then apply no restriction.
        /// </summary>
        public static bool IsBiomeBossDefeated(Character character, Heightmap.Biome biome = Heightmap.Biome.None)
        {
            if (character == null) return true;
            if (ZoneSystem.instance == null) return true;

            if (character.IsBoss())
            {
                if (!string.IsNullOrEmpty(character.m_defeatSetGlobalKey))
                {
                    return ZoneSystem.instance.GetGlobalKey(character.m_defeatSetGlobalKey);
                }

                // Strips the (Clone) suffix Unity appends to instantiated objects before matching.
                // The checks run in order, and the first substring that matches decides which key
                // is read.
                string prefabName = character.gameObject.name.Replace("(Clone)", "").Trim().ToLowerInvariant();
                if (prefabName.Contains("eikthyr")) return ZoneSystem.instance.GetGlobalKey("defeated_eikthyr");
                if (prefabName.Contains("gdking") || prefabName.Contains("elder")) return ZoneSystem.instance.GetGlobalKey("defeated_gdking");
                if (prefabName.Contains("bonemass")) return ZoneSystem.instance.GetGlobalKey("defeated_bonemass");
                if (prefabName.Contains("dragon") || prefabName.Contains("moder")) return ZoneSystem.instance.GetGlobalKey("defeated_dragon");
                if (prefabName.Contains("goblinking") || prefabName.Contains("yagluth")) return ZoneSystem.instance.GetGlobalKey("defeated_goblinking");
                if (prefabName.Contains("queen") || prefabName.Contains("seekerqueen")) return ZoneSystem.instance.GetGlobalKey("defeated_queen");
                if (prefabName.Contains("fader")) return ZoneSystem.instance.GetGlobalKey("defeated_fader");

                return true;
            }

            if (biome == Heightmap.Biome.None)
            {
                biome = Heightmap.FindBiome(character.transform.position);
            }

            return IsBossDefeatedForBiome(biome);
        }

        /// <summary>
        /// Maps a biome to the key of the boss that gates it. Ocean reuses the second key and
        /// DeepNorth the last. Biome.None and any value not listed return true, so creatures there
        /// are never held back.
        /// </summary>
        public static bool IsBossDefeatedForBiome(Heightmap.Biome biome)
        {
            if (ZoneSystem.instance == null) return true;

            switch (biome)
            {
                case Heightmap.Biome.Meadows:
                    return ZoneSystem.instance.GetGlobalKey("defeated_eikthyr");
                case Heightmap.Biome.BlackForest:
                    return ZoneSystem.instance.GetGlobalKey("defeated_gdking");
                case Heightmap.Biome.Swamp:
                    return ZoneSystem.instance.GetGlobalKey("defeated_bonemass");
                case Heightmap.Biome.Mountain:
                    return ZoneSystem.instance.GetGlobalKey("defeated_dragon");
                case Heightmap.Biome.Plains:
                    return ZoneSystem.instance.GetGlobalKey("defeated_goblinking");
                case Heightmap.Biome.Mistlands:
                    return ZoneSystem.instance.GetGlobalKey("defeated_queen");
                case Heightmap.Biome.AshLands:
                    return ZoneSystem.instance.GetGlobalKey("defeated_fader");
                case Heightmap.Biome.Ocean:
                    return ZoneSystem.instance.GetGlobalKey("defeated_gdking");
                case Heightmap.Biome.DeepNorth:
                    return ZoneSystem.instance.GetGlobalKey("defeated_fader");
                default:
                    return true;
            }
        }

        /// <summary>
        /// Runs after the level roll. An ungated biome forces level 1; otherwise the rolled value
        /// is only ever lowered to GetMaxAllowedLevel, never raised. With two keys set the cap is
        /// 7, so a roll of 9 becomes 7 and a roll of 4 stays 4.
        /// </summary>
        public static void DetermineLevel_Postfix(Character character, ref int __result)
        {
            if (character == null) return;
            if (character.IsPlayer() || character.IsTamed()) return;

            if (!IsBiomeBossDefeated(character))
            {
                __result = 1;
                return;
            }

            int maxLevel = GetMaxAllowedLevel();
            if (__result > maxLevel)
            {
                __result = maxLevel;
            }
        }

        /// <summary>
        /// Applies the same rule to the reported cap, so this value never exceeds what
        /// DetermineLevel_Postfix would allow for the same creature.
        /// </summary>
        public static void GetMaxCreatureLevel_Postfix(Character character, ref int __result)
        {
            if (character == null) return;
            if (character.IsPlayer() || character.IsTamed()) return;

            if (!IsBiomeBossDefeated(character))
            {
                __result = 1;
                return;
            }

            int maxLevel = GetMaxAllowedLevel();
            if (__result > maxLevel)
            {
                __result = maxLevel;
            }
        }

        /// <summary>
        /// Clears the selected modifiers in place when the biome is gated. A result that is not an
        /// IDictionary passes through unchanged.
        /// </summary>
        public static void SelectModifiersForCreature_Postfix(Character character, ref object __result)
        {
            if (character == null) return;
            if (character.IsPlayer() || character.IsTamed()) return;

            if (!IsBiomeBossDefeated(character))
            {
                if (__result is IDictionary dict)
                {
                    dict.Clear();
                }
            }
        }

        /// <summary>
        /// Runs before setup and empties the caller's collection in place, so the original sees it
        /// empty and the caller's object stays empty afterward.
        /// </summary>
        public static void SetupModifiers_Prefix(Character character, object selectedMods)
        {
            if (character == null) return;
            if (character.IsPlayer() || character.IsTamed()) return;

            if (!IsBiomeBossDefeated(character))
            {
                if (selectedMods is IDictionary dict)
                {
                    dict.Clear();
                }
            }
        }

        /// <summary>
        /// Returning false skips the original with __result false, so a gated creature never gets
        /// the modifier; otherwise the original runs and sets its own result.
        /// </summary>
        public static bool AddCreatureModifier_Prefix(Character character, ref bool __result)
        {
            if (character == null) return true;
            if (character.IsPlayer() || character.IsTamed()) return true;

            if (!IsBiomeBossDefeated(character))
            {
                __result = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same gate as AddCreatureModifier_Prefix: a gated creature never rolls an evolution, and
        /// the caller sees false.
        /// </summary>
        public static bool TryRollEvolutionModifier_Prefix(Character character, ref bool __result)
        {
            if (character == null) return true;
            if (character.IsPlayer() || character.IsTamed()) return true;

            if (!IsBiomeBossDefeated(character))
            {
                __result = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// For a gated creature, the original is skipped entirely. No __result is written, so any
        /// return value the caller sees is the type's default.
        /// </summary>
        public static bool ModifierExecution_Prefix(Character character)
        {
            if (character == null) return true;
            if (character.IsPlayer() || character.IsTamed()) return true;

            if (!IsBiomeBossDefeated(character))
            {
                return false;
            }

            return true;
        }
    }
}
