/*
 * Checks how the plugin changes creatures after Host.World starts each test. Taming time, breeding
 * settings and sleep distance are adjusted at Awake. Spawns are skipped near crowds, and SetLevel
 * is capped by the boss keys set on the ZoneSystem. Each test works at its own far coordinate.
 */
using UnityEngine;
using Xunit;
using static Scene;

public class CreatureTests
{
    [Fact]
    public void TamingTimeIsCappedAt600()
    {
        Host.World();
        // 1800 is lowered to 600 and 500 is kept, so 600 is a ceiling.
        Assert.Equal(600f, Awoken<Tameable>(t => t.m_tamingTime = 1800f).m_tamingTime);
        Assert.Equal(500f, Awoken<Tameable>(t => t.m_tamingTime = 500f).m_tamingTime);
    }

    [Fact]
    public void BreedingIsFasterWithMoreCreaturesAndRange()
    {
        Host.World();
        Procreation procreation = Awoken<Procreation>(p => p.m_totalCheckRange = 5f);
        // A range of 5 becomes 20 and a range of 30 is kept, so 20 is a floor.
        Assert.Equal((120f, 10, 20f), (procreation.m_pregnancyDuration, procreation.m_maxCreatures, procreation.m_totalCheckRange));
        Assert.Equal(30f, Awoken<Procreation>(p => p.m_totalCheckRange = 30f).m_totalCheckRange);
    }

    [Fact]
    public void SleepDistanceIsRaisedTo35()
    {
        Host.World();
        Assert.Equal(35f, Awoken<MonsterAI>(m => m.m_fallAsleepDistance = 10f).m_fallAsleepDistance);
        Assert.Equal(50f, Awoken<MonsterAI>(m => m.m_fallAsleepDistance = 50f).m_fallAsleepDistance);
    }

    [Fact]
    public void SpawnIsSkippedBesideTenWildLivingCreaturesUnlessItIsAnEvent()
    {
        Host.World();
        var point = new Vector3(-3000, 0, 0);
        // Nine wild characters count, but the player, the tamed and the dead ones don't, and the
        // one 46 units away is out of range. So the first spawn happens and becomes the tenth,
        // which blocks the second.
        for (int i = 0; i < 9; i++) Add<Character>(point);
        Add<Player>(point);
        Add<Character>(point).m_tamed = true;
        Add<Character>(point).m_dead = true;
        Add<Character>(new Vector3(-3000, 0, 46));
        SpawnSystem spawner = new GameObject("spawner").AddComponent<SpawnSystem>();
        var critter = new SpawnSystem.SpawnData();

        Assert.NotNull(spawner.Spawn(critter, point, false));
        Assert.Null(spawner.Spawn(critter, point, false));
        Assert.Equal(point, spawner.Spawn(critter, point, true).transform.position);
    }

    [Fact]
    public void SetLevelFollowsTheBossesOfTheBiome()
    {
        ZoneSystem zone = Host.World();
        Add<Heightmap>(new Vector3(-5000, 0, 0)).m_biome = Heightmap.Biome.Meadows;
        var meadows = new Vector3(-5010, 0, 20);
        int Level(Character creature, int level)
        {
            creature.transform.position = meadows;
            creature.SetLevel(level);
            return creature.m_level;
        }

        // With no boss beaten, a wild creature is held to 1, while players and tamed creatures
        // keep what they ask for.
        Assert.Equal(1, Level(Add<Character>(meadows), 5));
        Assert.Equal(20, Level(Add<Player>(meadows), 20));
        Assert.Equal(20, Level(Awoken<Character>(c => c.m_tamed = true), 20));
        zone.SetGlobalKey("defeated_eikthyr");
        Assert.Equal(5, Level(Add<Character>(meadows), 9));
        Assert.Equal(2, Level(Add<Character>(meadows), 2));
        zone.SetGlobalKey("defeated_gdking");
        zone.SetGlobalKey("defeated_bonemass");
        zone.SetGlobalKey("defeated_dragon");
        // After four bosses the cap is 11, and it also holds where this test adds no heightmap.
        Assert.Equal(11, Level(Add<Character>(meadows), 20));
        Character outside = Add<Character>(new Vector3(-9000, 0, 0));
        outside.SetLevel(20);
        Assert.Equal(11, outside.m_level);

        // A boss is judged by its own key, else by its prefab name, not by the biome it stands in.
        Assert.Equal(1, Level(Awoken<Character>(c => (c.m_boss, c.m_defeatSetGlobalKey) = (true, "defeated_queen")), 9));
        Assert.Equal(9, Level(Awoken<Character>(c => (c.m_boss, c.gameObject.name) = (true, "Bonemass(Clone)")), 9));
        Assert.Equal(1, Level(Awoken<Character>(c => (c.m_boss, c.gameObject.name) = (true, "GoblinKing(Clone)")), 9));
    }
}
