// Builds the host's objects as a game scene holds them; the example and the tests share it.
using System;
using System.Reflection;
using UnityEngine;

public static class Scene
{
    /// <summary>
    /// The loader's part for the soft dependencies: it loads them first, then starts CraftFromContainers.
    /// </summary>
    public static void LoadMods()
    {
        foreach (string mod in new[] { "StarLevelSystem", "EpicLoot", "CraftFromContainers" }) Assembly.Load(mod);
        new GameObject("CraftFromContainers").AddComponent<CraftFromContainers.BepInExPlugin>();
    }

    public static T Add<T>(Vector3 position) where T : Component, new()
    {
        T component = new GameObject(typeof(T).Name).AddComponent<T>();
        component.transform.position = position;
        return component;
    }

    /// <summary>
    /// Sets up a prefab's component while its object is inactive, then activates it, so that Awake
    /// sees the values.
    /// </summary>
    public static T Awoken<T>(Action<T> setup) where T : Component, new()
    {
        var prefab = new GameObject(typeof(T).Name);
        prefab.SetActive(false);
        T component = prefab.AddComponent<T>();
        setup(component);
        prefab.SetActive(true);
        return component;
    }

    /// <summary>
    /// An item prefab, registered in ObjectDB.
    /// </summary>
    public static ItemDrop Prefab(string name)
    {
        ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
        item.m_itemData.m_shared.m_name = name;
        ObjectDB.instance.m_items.Add(item.gameObject);
        return item;
    }

    /// <summary>
    /// An item of that prefab as a saved game holds it: its shared data and no drop prefab.
    /// </summary>
    public static ItemDrop.ItemData Stack(ItemDrop prefab) => new ItemDrop.ItemData { m_shared = prefab.m_itemData.m_shared };

    /// <summary>
    /// A container whose collider stands on a child object.
    /// </summary>
    public static Container Chest(Vector3 position)
    {
        Container chest = Add<Container>(position);
        Add<Collider>(position).transform.parent = chest.transform;
        return chest;
    }
}
