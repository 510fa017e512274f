// Stand-in for the game's world and creature classes, not the game itself: each method does the one
// plain thing its name says on the stand-in's own state, and Awake runs as the engine runs it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<string> m_globalKeys = new HashSet<string>();

    private void Awake() => instance = this;

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name);

    public void SetGlobalKey(string name) => m_globalKeys.Add(name);
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None, Meadows, BlackForest, Swamp, Mountain, Plains, Mistlands, AshLands, DeepNorth, Ocean }

    public Biome m_biome;
    // The side of the square of ground, centred on the transform, that this heightmap covers.
    public float m_width = 64f;

    public static Biome FindBiome(Vector3 point)
    {
        Heightmap map = GameObject.FindObjectsOfType<Heightmap>().FirstOrDefault(h =>
            Math.Abs(point.x - h.transform.position.x) <= h.m_width / 2 && Math.Abs(point.z - h.transform.position.z) <= h.m_width / 2);
        return map == null ? Biome.None : map.m_biome;
    }
}

public class Character : MonoBehaviour
{
    public string m_defeatSetGlobalKey = "";
    public bool m_boss;
    public bool m_tamed;
    public bool m_dead;
    public int m_level = 1;

    public static List<Character> GetAllCharacters() => GameObject.FindObjectsOfType<Character>().ToList();

    public bool IsBoss() => m_boss;

    public bool IsPlayer() => this is Player;

    public bool IsTamed() => m_tamed;

    public bool IsDead() => m_dead;

    public void SetLevel(int level) => m_level = level;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    public readonly HashSet<string> m_knownPieces = new HashSet<string>();

    private void Awake() => m_localPlayer = this;

    /// <summary>
    /// Learns the item of each recipe of ObjectDB and each piece of the tables that the player's items carry.
    /// </summary>
    public void UpdateKnownRecipesList()
    {
        foreach (Recipe recipe in ObjectDB.instance.m_recipes) m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
        var tables = new List<PieceTable>();
        m_inventory.GetAllPieceTables(tables);
        foreach (PieceTable table in tables)
        {
            foreach (GameObject piece in table.m_pieces) m_knownPieces.Add(piece.GetComponent<Piece>().m_name);
        }
    }
}

public class Tameable : MonoBehaviour
{
    public float m_tamingTime = 1800f;

    private void Awake()
    {
    }
}

public class Procreation : MonoBehaviour
{
    public float m_pregnancyDuration = 60f;
    public int m_maxCreatures = 4;
    public float m_totalCheckRange = 10f;

    private void Awake()
    {
    }
}

public class MonsterAI : MonoBehaviour
{
    public float m_fallAsleepDistance = 20f;

    private void Awake()
    {
    }
}

public class SpawnSystem : MonoBehaviour
{
    public class SpawnData
    {
        public string m_name = "Creature";
    }

    /// <summary>
    /// Places a new wild creature at the spawn point and returns it.
    /// </summary>
    public GameObject Spawn(SpawnData critter, Vector3 spawnPoint, bool eventSpawner)
    {
        var creature = new GameObject(critter.m_name);
        creature.transform.position = spawnPoint;
        creature.AddComponent<Character>();
        return creature;
    }
}
