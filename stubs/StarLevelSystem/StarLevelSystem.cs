// Stand-in for the StarLevelSystem mod, not the mod itself: it picks creature levels and keeps each
// creature's modifiers, working out its answers from what it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StarLevelSystem.modules.LevelSystem
{
    public static class LevelSelection
    {
        /// <summary>
        /// The base level, one more for each full step of distance from the world's centre, and the
        /// bonuses, up to the maximum.
        /// </summary>
        public static int DetermineLevel(Character character, int baseLevel, float distanceFromCenter, float distancePerLevel, int nightBonus, int biomeBonus, int maxLevel) =>
            Math.Min(maxLevel, baseLevel + (int)(distanceFromCenter / distancePerLevel) + nightBonus + biomeBonus);

        /// <summary>
        /// Each harder biome allows two more stars.
        /// </summary>
        public static int GetMaxCreatureLevel(Character character) => 1 + 2 * (int)Heightmap.FindBiome(character.transform.position);
    }
}

namespace StarLevelSystem.modules.Modifiers
{
    public static class CreatureModifiers
    {
        private static readonly string[] s_pool = { "Fire", "Frost", "Poison", "Lightning", "Fast", "Big" };
        private static readonly Dictionary<Character, Dictionary<string, float>> s_modifiers = new Dictionary<Character, Dictionary<string, float>>();
        // The creatures and modifiers whose effect has run.
        public static readonly List<(Character, string)> RunEffects = new List<(Character, string)>();

        public static Dictionary<string, float> GetModifiers(Character character)
        {
            if (!s_modifiers.TryGetValue(character, out Dictionary<string, float> modifiers)) s_modifiers[character] = modifiers = new Dictionary<string, float>();
            return modifiers;
        }

        /// <summary>
        /// The first modifiers of the pool, as many as asked, each as strong as the creature's level.
        /// </summary>
        public static Dictionary<string, float> SelectModifiersForCreature(Character character, int count) =>
            s_pool.Take(count).ToDictionary(name => name, name => (float)character.m_level);

        public static void SetupModifiers(Character character, Dictionary<string, float> selectedMods)
        {
            foreach (KeyValuePair<string, float> modifier in selectedMods) AddCreatureModifier(character, modifier.Key, modifier.Value);
        }

        public static bool AddCreatureModifier(Character character, string modifier, float power) => GetModifiers(character).TryAdd(modifier, power);

        /// <summary>
        /// The creature evolves when the roll falls under the chance.
        /// </summary>
        public static bool TryRollEvolutionModifier(Character character, float chance, float roll) =>
            roll < chance && AddCreatureModifier(character, "Evolved", character.m_level);

        public static void RunOnceModifier(Character character, string modifier) => RunEffects.Add((character, modifier));

        /// <summary>
        /// Runs the effect of each of the creature's modifiers once it has started.
        /// </summary>
        public static void StartupModifier(Character character)
        {
            foreach (string modifier in GetModifiers(character).Keys) RunOnceModifier(character, modifier);
        }
    }
}
