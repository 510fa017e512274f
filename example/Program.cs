// The start: does the loader's part, as BepInEx does, then the game's part once for each job, and
// prints what came back.
using System;
using System.Collections.Generic;
using EpicLoot.Crafting;
using StarLevelSystem.modules.LevelSystem;
using StarLevelSystem.modules.Modifiers;
using UnityEngine;
using static Scene;

// The loader loads the soft dependencies first, then creates each plugin as a component.
LoadMods();
// The host object's name is not what the logs show: the plugin's log source takes the Name of its
// BepInPlugin attribute, which the BaseUnityPlugin constructor reads.
new GameObject("MelteNoFixes").AddComponent<PelriZo.MelteNoFixesPlugin>();

// A world whose first boss is beaten: the meadows are open, the black forest is locked.
ZoneSystem zone = new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
// Only the first boss key is set, so a meadows creature asked for level 9 should come out at 5, as
// the creature tests assert for the same key.
zone.SetGlobalKey("defeated_eikthyr");
Add<Heightmap>(new Vector3(0, 0, 0)).m_biome = Heightmap.Biome.Meadows;
Add<Heightmap>(new Vector3(1000, 0, 0)).m_biome = Heightmap.Biome.BlackForest;
ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
ItemDrop copper = Prefab("CopperOre"), tin = Prefab("TinOre"), wood = Prefab("Wood"), broken = Prefab("Broken");
// With its shared data nulled, the item still has a prefab but no data, which is the broken input
// the conversion, recipe and container checks below must drop or survive.
broken.m_itemData.m_shared = null;
Player player = Add<Player>(new Vector3(0, 0, 0));

Console.WriteLine("-- Smelter and drop prefabs (jobs 2, 3, 12) --");
// As in the stability tests, the conversions are set up in the Awoken callback, and the entry
// whose item has no shared data should be gone by the count printed next.
Smelter smelter = Awoken<Smelter>(s => s.m_conversion.AddRange(new[] { new Smelter.ItemConversion { m_from = broken }, new Smelter.ItemConversion { m_from = tin }, new Smelter.ItemConversion { m_from = copper } }));
Console.WriteLine("Conversions after Awake: " + smelter.m_conversion.Count);
// Putting the broken entry back after Awake checks that the hover text cleans the list itself, as
// the stability tests do by inserting a null before each call.
smelter.m_conversion.Insert(0, new Smelter.ItemConversion { m_from = broken });
Console.WriteLine("OnHoverAddOre: " + smelter.OnHoverAddOre());
Container chest = Chest(new Vector3(3, 0, 0));
// The mod test puts an item with no shared data in a chest near the smelter and expects a caught
// warning, with the player's ore still queued.
chest.GetInventory().AddItem(broken.m_itemData);
ItemDrop.ItemData chestWood = Stack(wood);
chest.GetInventory().AddItem(chestWood);
player.GetInventory().AddItem(Stack(copper));
Console.WriteLine("OnAddOre (CraftFromContainers' prefix meets a broken item): " + smelter.OnAddOre(player) + ", queue: " + string.Join(", ", smelter.m_queue));
// The chest is 3 units away, well inside the 24 units at which the stability tests still see a
// drop prefab set.
Console.WriteLine("Wood in the chest got its drop prefab: " + chestWood.m_dropPrefab?.name);
var package = new ZPackage();
package.m_items.Add(Stack(tin));
var loaded = new Inventory();
loaded.Load(package);
Console.WriteLine("Inventory.Load: TinOre's drop prefab is " + loaded.GetAllItems()[0].m_dropPrefab?.name);

Console.WriteLine("-- Creatures and spawns (jobs 4 to 8) --");
// The creature tests expect 600 here: taming times above 600 are capped, and lower ones are kept.
Console.WriteLine("Taming time 1800 -> " + Awoken<Tameable>(t => t.m_tamingTime = 1800).m_tamingTime);
// Only the range is set, yet the creature tests expect pregnancy 120, at most 10 creatures, and
// the range raised from 5 to 20.
Procreation procreation = Awoken<Procreation>(p => p.m_totalCheckRange = 5);
Console.WriteLine($"Procreation: pregnancy {procreation.m_pregnancyDuration}, max {procreation.m_maxCreatures}, range {procreation.m_totalCheckRange}");
Console.WriteLine("Fall-asleep distance 10 -> " + Awoken<MonsterAI>(m => m.m_fallAsleepDistance = 10).m_fallAsleepDistance);
var spawnPoint = new Vector3(500, 0, 500);
// Ten wild, living creatures stand at one point, so a normal spawn there is skipped and an event
// spawn still goes through: this prints none, then a name.
for (int i = 0; i < 10; i++) Add<Character>(spawnPoint);
SpawnSystem spawner = new GameObject("spawner").AddComponent<SpawnSystem>();
var critter = new SpawnSystem.SpawnData { m_name = "Boar" };
Console.WriteLine("Spawn beside 10 wild creatures: " + (spawner.Spawn(critter, spawnPoint, false)?.name ?? "none") + "; as an event: " + spawner.Spawn(critter, spawnPoint, true)?.name);
Character meadowsCreature = Add<Character>(new Vector3(10, 0, 10)), forestCreature = Add<Character>(new Vector3(1010, 0, 0));
meadowsCreature.SetLevel(9);
forestCreature.SetLevel(9);
Console.WriteLine($"SetLevel(9): meadows {meadowsCreature.m_level}, black forest {forestCreature.m_level}");

Console.WriteLine("-- Recipes and build pieces (job 9) --");
db.m_recipes.AddRange(new[] { new Recipe { m_item = copper }, new Recipe { m_item = broken } });
player.UpdateKnownRecipesList();
// The recipe whose item lacks shared data should be dropped, leaving only CopperOre.
Console.WriteLine("Known recipes: " + string.Join(", ", player.m_knownRecipes));
var table = new PieceTable();
// The null entry and the object without a Piece are dropped, so one piece, the Workbench, is kept.
table.m_pieces.AddRange(new[] { null, new GameObject("no piece"), Add<Piece>(new Vector3(0, 0, 0)).gameObject });
table.m_pieces[2].GetComponent<Piece>().m_name = "Workbench";
table.UpdateAvailable(new HashSet<string>(), player, false, true);
Console.WriteLine($"Pieces of 3 kept: {table.m_pieces.Count}, available: {table.m_availablePieces[0].m_name}");
InventoryGui gui = new GameObject("gui").AddComponent<InventoryGui>();
gui.UpdateRecipeList(new List<Recipe> { new Recipe(), new Recipe { m_item = wood } });
Console.WriteLine("Recipe list: " + string.Join(", ", gui.m_recipeList));

Console.WriteLine("-- StarLevelSystem, EpicLoot (jobs 10, 11) --");
// These are the arguments the mod test uses; there, the open meadows after the first boss give 5.
Console.WriteLine("DetermineLevel for 13 in the meadows: " + LevelSelection.DetermineLevel(meadowsCreature, 1, 5000, 500, 1, 1, 20));
Console.WriteLine("GetMaxCreatureLevel in the black forest: " + LevelSelection.GetMaxCreatureLevel(forestCreature));
foreach (Character creature in new[] { meadowsCreature, forestCreature })
{
    // The mod test expects no selected, added or evolved modifiers in a locked biome, while in an
    // open one they go through, so the two lines should differ.
    int selected = CreatureModifiers.SelectModifiersForCreature(creature, 3).Count;
    CreatureModifiers.SetupModifiers(creature, new Dictionary<string, float> { ["Fire"] = 2 });
    bool added = CreatureModifiers.AddCreatureModifier(creature, "Fast", 1), evolved = CreatureModifiers.TryRollEvolutionModifier(creature, 0.5f, 0.1f);
    CreatureModifiers.StartupModifier(creature);
    Console.WriteLine($"Modifiers in the {Heightmap.FindBiome(creature.transform.position)}: selected {selected}, added {added}, evolved {evolved}, kept {CreatureModifiers.GetModifiers(creature).Count}, effects run {CreatureModifiers.RunEffects.FindAll(e => e.Item1 == creature).Count}");
}
// Re-augmenting should cost nothing, so the call gives null and the word null is printed.
Console.WriteLine("GetReAugmentCost: " + (EnchantCostsHelper.GetReAugmentCost(copper.m_itemData, 2)?.ToString() ?? "null"));
