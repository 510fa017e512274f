// Stand-in for the game's item, inventory, recipe and crafting station classes, not the game itself:
// each method does the one plain thing its name says on the stand-in's own state, and throws where
// that plain thing meets a broken entry.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name = "";
            public PieceTable m_buildPieces;
        }
    }
}

/// <summary>
/// A saved inventory: the items that it carries.
/// </summary>
public class ZPackage
{
    public readonly List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public void AddItem(ItemDrop.ItemData item) => m_inventory.Add(item);

    public ItemDrop.ItemData GetItem(string name) => m_inventory.Find(item => item.m_shared.m_name == name);

    /// <summary>
    /// Takes one item of that name out of the inventory and returns it, or null when there is none.
    /// </summary>
    public ItemDrop.ItemData RemoveItem(string name)
    {
        ItemDrop.ItemData item = GetItem(name);
        m_inventory.Remove(item);
        return item;
    }

    public void Load(ZPackage pkg) => m_inventory.AddRange(pkg.m_items);

    public void Load(ZPackage pkg, bool clear)
    {
        if (clear) m_inventory.Clear();
        m_inventory.AddRange(pkg.m_items);
    }

    public void GetAllPieceTables(List<PieceTable> tables) =>
        tables.AddRange(m_inventory.Select(item => item.m_shared.m_buildPieces).Where(table => table != null));
}

public class Container : MonoBehaviour
{
    public Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;
}

public class Recipe
{
    public ItemDrop m_item;
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
}

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
    public readonly List<Piece> m_availablePieces = new List<Piece>();

    public void UpdateAvailable(HashSet<string> knownRecipes, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        foreach (GameObject prefab in m_pieces)
        {
            Piece piece = prefab.GetComponent<Piece>();
            if (noPlacementCost || knownRecipes.Contains(piece.m_name)) m_availablePieces.Add(piece);
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() => instance = this;

    public GameObject GetItemPrefab(ItemDrop.ItemData.SharedData shared) =>
        m_items.Find(prefab => prefab.GetComponent<ItemDrop>().m_itemData.m_shared == shared);

    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }
}

public class InventoryGui : MonoBehaviour
{
    public readonly List<string> m_recipeList = new List<string>();

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        m_recipeList.Clear();
        foreach (Recipe recipe in recipes) m_recipeList.Add(recipe.m_item.m_itemData.m_shared.m_name);
    }
}

public class Smelter : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
    }

    public ItemDrop m_fuelItem;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    // The drop prefab names of the ore waiting to be smelted.
    public readonly List<string> m_queue = new List<string>();
    public int m_fuel;

    private void Awake()
    {
    }

    /// <summary>
    /// Moves the first ore that a conversion takes from the user's inventory into the queue.
    /// </summary>
    public bool OnAddOre(Humanoid user)
    {
        foreach (ItemConversion conversion in m_conversion)
        {
            ItemDrop.ItemData ore = user.GetInventory().RemoveItem(conversion.m_from.m_itemData.m_shared.m_name);
            if (ore == null) continue;
            m_queue.Add(ore.m_dropPrefab.name);
            return true;
        }
        return false;
    }

    public string OnHoverAddOre() => "Add " + string.Join(", ", m_conversion.Select(c => c.m_from.m_itemData.m_shared.m_name));

    public bool OnAddFuel(Humanoid user)
    {
        if (user.GetInventory().RemoveItem(m_fuelItem.m_itemData.m_shared.m_name) == null) return false;
        m_fuel++;
        return true;
    }

    public string OnHoverAddFuel() => $"{m_fuelItem.m_itemData.m_shared.m_name} {m_fuel}";
}

public class CookingStation : MonoBehaviour
{
    public class ItemConversion
    {
        public ItemDrop m_from;
    }

    public ItemDrop m_fuelItem;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public int m_fuel;

    private void Awake()
    {
    }

    public bool OnAddFuelSwitch(Humanoid user)
    {
        if (user.GetInventory().RemoveItem(m_fuelItem.m_itemData.m_shared.m_name) == null) return false;
        m_fuel++;
        return true;
    }

    /// <summary>
    /// Returns the first item of the inventory that a conversion takes, or null.
    /// </summary>
    public ItemDrop.ItemData FindCookableItem(Inventory inventory) =>
        m_conversion.Select(c => inventory.GetItem(c.m_from.m_itemData.m_shared.m_name)).FirstOrDefault(item => item != null);
}

public class Fireplace : MonoBehaviour
{
    public ItemDrop m_fuelItem;
    public int m_fuel;

    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (user.GetInventory().RemoveItem(m_fuelItem.m_itemData.m_shared.m_name) == null) return false;
        m_fuel++;
        return true;
    }
}
