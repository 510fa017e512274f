/*
 * Covers the patches that keep stations working with broken data and that fill in missing drop
 * prefabs. Conversions with no item, or with an item lacking shared data, are removed at Awake and
 * again before each smelter or cooking station call. The user's items, items in nearby containers
 * and items in loaded inventories get a drop prefab, found by shared data or else by name, and one
 * already set is never replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Scene;

public class StabilityTests
{
    [Fact]
    public void BrokenConversionsAreRemovedBeforeTheStationsUseThem()
    {
        Host.World();
        ItemDrop copper = Prefab("CopperOre"), wood = Prefab("Wood"), meat = Prefab("RawMeat"), broken = Prefab("Broken");
        broken.m_itemData.m_shared = null;
        Player user = Add<Player>(new Vector3(-7000, 0, 0));
        foreach (ItemDrop item in new[] { copper, wood, wood, meat }) user.GetInventory().AddItem(Stack(item));
        Smelter smelter = Awoken<Smelter>(s =>
        {
            s.m_fuelItem = wood;
            s.m_conversion.AddRange(new[] { new Smelter.ItemConversion(), new Smelter.ItemConversion { m_from = copper } });
        });
        CookingStation station = Awoken<CookingStation>(c =>
        {
            c.m_fuelItem = wood;
            c.m_conversion.AddRange(new[] { new CookingStation.ItemConversion(), new CookingStation.ItemConversion { m_from = meat } });
        });
        Assert.Single(smelter.m_conversion);
        Assert.Single(station.m_conversion);

        var results = new List<object>();
        // A null conversion is put back at the front before every call. The single entry left
        // afterwards shows that each method cleans the list itself, not only Awake.
        foreach (Func<object> call in new Func<object>[] { () => smelter.OnHoverAddOre(), () => smelter.OnAddOre(user), () => smelter.OnAddFuel(user), () => smelter.OnHoverAddFuel() })
        {
            smelter.m_conversion.Insert(0, null);
            results.Add(call());
            Assert.Single(smelter.m_conversion);
        }
        foreach (Func<object> call in new Func<object>[] { () => station.OnAddFuelSwitch(user), () => station.FindCookableItem(user.GetInventory()).m_shared.m_name })
        {
            // The broken conversion is appended rather than inserted, so the cooking station calls
            // must skip it at the end of the list as well.
            station.m_conversion.Add(new CookingStation.ItemConversion { m_from = broken });
            results.Add(call());
            Assert.Single(station.m_conversion);
        }
        // Results follow the call order, so Wood 1 from the fuel hover is read after OnAddFuel has
        // run.
        Assert.Equal(new object[] { "Add CopperOre", true, true, "Wood 1", true, "RawMeat" }, results);
        Assert.Equal(new[] { "CopperOre" }, smelter.m_queue);
    }

    [Fact]
    public void ItemsOfTheUserAndOfNearbyContainersGetTheirDropPrefab()
    {
        Host.World();
        ItemDrop copper = Prefab("CopperOre"), wood = Prefab("Wood");
        var position = new Vector3(-11000, 0, 0);
        Player user = Add<Player>(position);
        ItemDrop.ItemData ore = Stack(copper), near = Stack(wood), far = Stack(wood);
        user.GetInventory().AddItem(ore);
        // Chests stand at 24 and 26 units, and only the nearer one's item gets a drop prefab, so
        // the search reach lies between the two.
        Chest(new Vector3(-11000, 0, 24)).GetInventory().AddItem(near);
        Chest(new Vector3(-11000, 0, 26)).GetInventory().AddItem(far);
        Smelter smelter = Add<Smelter>(position);
        smelter.m_conversion.Add(new Smelter.ItemConversion { m_from = copper });

        Assert.True(smelter.OnAddOre(user));
        Assert.Equal(new[] { "CopperOre" }, smelter.m_queue);
        Assert.Same(wood.gameObject, near.m_dropPrefab);
        Assert.Null(far.m_dropPrefab);
    }

    [Fact]
    public void FireplacesCookingStationsAndLoadedInventoriesRepairTheirItems()
    {
        Host.World();
        ItemDrop wood = Prefab("Wood"), meat = Prefab("RawMeat");
        Player user = Add<Player>(new Vector3(-13000, 0, 0));
        ItemDrop.ItemData fuel = Stack(wood), kept = Stack(wood);
        user.GetInventory().AddItem(fuel);
        user.GetInventory().AddItem(kept);
        Fireplace fireplace = Add<Fireplace>(new Vector3(-13000, 0, 0));
        fireplace.m_fuelItem = wood;
        Assert.True(fireplace.Interact(user, false, false));
        // The second wood stack also gets its drop prefab through the fireplace interaction.
        Assert.Same(wood.gameObject, kept.m_dropPrefab);

        CookingStation station = Add<CookingStation>(new Vector3(-13000, 0, 0));
        station.m_conversion.Add(new CookingStation.ItemConversion { m_from = meat });
        var pantry = new Inventory();
        pantry.AddItem(Stack(meat));
        Assert.Same(meat.gameObject, station.FindCookableItem(pantry).m_dropPrefab);

        // Both Load overloads are tried; the second gets true as its extra argument.
        foreach (Action<Inventory, ZPackage> load in new Action<Inventory, ZPackage>[] { (i, p) => i.Load(p), (i, p) => i.Load(p, true) })
        {
            var package = new ZPackage();
            package.m_items.Add(Stack(meat));
            var inventory = new Inventory();
            load(inventory, package);
            Assert.Same(meat.gameObject, inventory.GetAllItems()[0].m_dropPrefab);
        }
    }

    [Fact]
    public void DropPrefabsAreFoundBySharedDataElseByNameAndNeverReplaced()
    {
        Host.World();
        // Two prefabs share the name Sword: an item holding the second one's shared data gets the
        // second, while an item matched only by name gets the first.
        ItemDrop first = Prefab("Sword"), second = Prefab("Sword");
        var other = new GameObject("other");
        ItemDrop.ItemData bySharedData = Stack(second);
        var byName = new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_name = "Sword" } };
        var unknown = new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_name = "Shield" } };
        var existing = new ItemDrop.ItemData { m_shared = second.m_itemData.m_shared, m_dropPrefab = other };
        var package = new ZPackage();
        package.m_items.AddRange(new[] { bySharedData, byName, unknown, existing });

        new Inventory().Load(package);

        Assert.Same(second.gameObject, bySharedData.m_dropPrefab);
        Assert.Same(first.gameObject, byName.m_dropPrefab);
        // A name no prefab has leaves the drop prefab null, and an item that already has one keeps
        // it.
        Assert.Null(unknown.m_dropPrefab);
        Assert.Same(other, existing.m_dropPrefab);
    }
}
