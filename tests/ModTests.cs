/*
 * Tests the patches on the optional StarLevelSystem and EpicLoot classes. The constructor fails
 * every test unless the StartupModifier patch was logged. Levels and modifiers are limited only in
 * biomes whose boss keys are not set, re-augmenting costs nothing, and an exception from a
 * CraftFromContainers prefix becomes a warning while the smelter call still succeeds.
 */
using System.Collections.Generic;
using EpicLoot.Crafting;
using StarLevelSystem.modules.LevelSystem;
using StarLevelSystem.modules.Modifiers;
using UnityEngine;
using Xunit;
using static Scene;

public class ModTests
{
    public ModTests()
    {
        Assert.Contains("Patched SLS StartupModifier", Host.ModLog);
    }

    [Fact]
    public void StarLevelSystemLevelsAreCappedByTheBossesBeaten()
    {
        Host.World("defeated_eikthyr");
        Add<Heightmap>(new Vector3(-19000, 0, 0)).m_biome = Heightmap.Biome.Mountain;
        Add<Heightmap>(new Vector3(-19100, 0, 0)).m_biome = Heightmap.Biome.Meadows;
        Character locked = Add<Character>(new Vector3(-19000, 0, 0)), open = Add<Character>(new Vector3(-19100, 0, 0));

        // With only the first boss beaten, the mountain is locked and gives 1, while the meadows
        // cap the same roll at 5. Changing the third and sixth arguments to 1000 and 0 gives 4.
        Assert.Equal(1, LevelSelection.DetermineLevel(locked, 1, 5000, 500, 1, 1, 20));
        Assert.Equal(5, LevelSelection.DetermineLevel(open, 1, 5000, 500, 1, 1, 20));
        Assert.Equal(4, LevelSelection.DetermineLevel(open, 1, 1000, 500, 1, 0, 20));
        Assert.Equal(1, LevelSelection.GetMaxCreatureLevel(locked));
        Assert.Equal(3, LevelSelection.GetMaxCreatureLevel(open));
    }

    [Fact]
    public void StarLevelSystemModifiersAreClearedOrSkippedInALockedBiomeOnly()
    {
        Host.World();
        Add<Heightmap>(new Vector3(-21000, 0, 0)).m_biome = Heightmap.Biome.Swamp;
        Character locked = Add<Character>(new Vector3(-21000, 0, 0)), player = Add<Player>(new Vector3(-21000, 0, 0));
        var outcomes = new List<string>();
        foreach (Character creature in new[] { locked, player })
        {
            var selected = new Dictionary<string, float> { ["Fire"] = 1f };
            CreatureModifiers.SetupModifiers(creature, selected);
            outcomes.Add($"{CreatureModifiers.SelectModifiersForCreature(creature, 2).Count} {selected.Count} {CreatureModifiers.AddCreatureModifier(creature, "Fast", 1f)} " +
                $"{CreatureModifiers.TryRollEvolutionModifier(creature, 1f, 0f)} {CreatureModifiers.GetModifiers(creature).Count}");
            CreatureModifiers.StartupModifier(creature);
            CreatureModifiers.RunOnceModifier(creature, "Big");
            outcomes.Add(CreatureModifiers.RunEffects.FindAll(e => e.Item1 == creature).Count.ToString());
        }
        // In the locked swamp nothing is selected, added, evolved or kept, the selected dictionary
        // is emptied, and neither the startup nor the run-once call runs an effect. The player
        // keeps everything and gets 4 effects.
        Assert.Equal(new[] { "0 0 False False 0", "0", "2 1 True True 3", "4" }, outcomes);
    }

    [Fact]
    public void EpicLootReAugmentingIsFree()
    {
        Host.World();
        Assert.Null(EnchantCostsHelper.GetReAugmentCost(Stack(Prefab("Sword")), 1));
    }

    [Fact]
    public void AnExceptionInACraftFromContainersPrefixIsLoggedAndTheGameGoesOn()
    {
        Host.World();
        ItemDrop copper = Prefab("CopperOre"), tin = Prefab("TinOre");
        var position = new Vector3(-23000, 0, 0);
        Player user = Add<Player>(position);
        user.GetInventory().AddItem(Stack(copper));
        Chest(position).GetInventory().AddItem(new ItemDrop.ItemData { m_shared = null });
        Smelter smelter = Add<Smelter>(position);
        smelter.m_conversion.AddRange(new[] { new Smelter.ItemConversion { m_from = tin }, new Smelter.ItemConversion { m_from = copper } });

        string log = Host.Capture(() => Assert.True(smelter.OnAddOre(user)));

        Assert.Contains("[Warning:Unity Log] [MelteNoFixes] Safely caught and suppressed exception in CraftFromContainers", log);
        // Despite the exception, the player's copper is still queued.
        Assert.Equal(new[] { "CopperOre" }, smelter.m_queue);
    }
}
