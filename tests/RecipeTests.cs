/*
 * Checks that recipes and build pieces the game can't read are filtered wherever they enter:
 * ObjectDB Awake and CopyOtherDB, the player's known lists, the crafting list,
 * PieceTable.UpdateAvailable and the inventory's piece tables. Null recipes, item-less recipes,
 * items without shared data, null pieces and objects without a Piece are dropped.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Scene;

public class RecipeTests
{
    [Fact]
    public void BrokenRecipesAreDroppedBeforeTheGameReadsThem()
    {
        Host.World();
        ItemDrop sword = Prefab("Sword"), broken = Prefab("Broken");
        broken.m_itemData.m_shared = null;
        // Recipes builds a fresh list on each call, so every entry point meets its own broken
        // entries, and only the Sword recipe is valid.
        List<Recipe> Recipes() => new List<Recipe> { null, new Recipe(), new Recipe { m_item = broken }, new Recipe { m_item = sword } };
        ObjectDB db = Awoken<ObjectDB>(d => d.m_recipes = Recipes());
        Assert.Single(db.m_recipes);

        var other = new GameObject("other DB");
        // Inactive, so Unity doesn't run this ObjectDB's Awake, and its list reaches CopyOtherDB
        // uncleaned.
        other.SetActive(false);
        other.AddComponent<ObjectDB>().m_recipes = Recipes();
        db.CopyOtherDB(other.GetComponent<ObjectDB>());
        Assert.Single(db.m_recipes);

        db.m_recipes = Recipes();
        Player player = Add<Player>(new Vector3(-15000, 0, 0));
        player.UpdateKnownRecipesList();
        Assert.Equal(new[] { "Sword" }, player.m_knownRecipes);

        InventoryGui gui = new GameObject("gui").AddComponent<InventoryGui>();
        gui.UpdateRecipeList(Recipes());
        Assert.Equal(new[] { "Sword" }, gui.m_recipeList);
    }

    [Fact]
    public void NullAndPiecelessBuildPiecesAreDroppedBeforeTheGameReadsThem()
    {
        Host.World();
        Piece workbench = Add<Piece>(new Vector3(-17000, 0, 0));
        workbench.m_name = "Workbench";
        PieceTable Table() => new PieceTable { m_pieces = new List<GameObject> { null, new GameObject("no piece"), workbench.gameObject } };
        ItemDrop hammer = Prefab("Hammer");
        hammer.m_itemData.m_shared.m_buildPieces = Table();
        Player player = Add<Player>(new Vector3(-17000, 0, 0));
        player.GetInventory().AddItem(Stack(hammer));

        player.UpdateKnownRecipesList();
        Assert.Equal(new[] { "Workbench" }, player.m_knownPieces);

        PieceTable table = Table();
        table.UpdateAvailable(new HashSet<string> { "Workbench" }, player, false, false);
        Assert.Same(workbench, Assert.Single(table.m_availablePieces));

        hammer.m_itemData.m_shared.m_buildPieces = Table();
        var tables = new List<PieceTable>();
        player.GetInventory().GetAllPieceTables(tables);
        Assert.Single(Assert.Single(tables).m_pieces);
    }
}
