/*
 * Each test starts a fresh game through the Play helpers, drives it with typed commands and frame
 * waits, and then checks script fields and on-screen labels. The tests cover inventory stacking
 * and equipping, experience, melee damage, turn order, the day-night cycle across loads, lighting
 * and quality settings, and quitting at game over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>The rules and branches the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void InventoryStacksEquipsAndConsumes()
    {
        NewGame(seed: Fighting);
        inventory bag = Player.thisInventory;
        GameObject potion = Enemies[0].randomLootDrop[0], sword = Enemies[0].randomLootDrop[1];
        bag.AddItem(potion);
        bag.AddItem(sword);
        Do("wait 0.1");
        // Potion appears once with amount 3, so the added potion joined a stack the bag already
        // held, while the added sword became a separate second entry.
        Assert.Equal(new[] { "Potion", "Sword", "Sword" }, bag.myInventory.Select(i => i.itemName));
        Item potions = bag.myInventory[0], first = bag.myInventory[1], second = bag.myInventory[2];
        Assert.Equal(3, potions.amount);

        // Equipping returns false because the item stays in the bag, and equipping the second
        // sword unequips the first.
        Assert.False(bag.UseItem(first, Player));
        Assert.False(bag.UseItem(second, Player));
        Assert.Equal((false, true), (first.equipped, second.equipped));
        // The bonuses match the equipped sword alone, not the sum of both swords.
        Assert.Equal((second.equipStrength, second.equipDefense), (Player.settings.AttackBonus, Player.settings.DefenseBonus));

        Player.settings.Health = 10f;
        // Each use heals 5 and takes one from the stack, so health goes 10 to 15 to 20 and the
        // amount goes 3 to 2 to 1.
        Assert.False(bag.UseItem(potions, Player));
        Assert.False(bag.UseItem(potions, Player));
        Assert.Equal((20f, 1), (Player.settings.Health, potions.amount));
        // Using the last potion returns true, which means the item leaves the bag.
        Assert.True(bag.UseItem(potions, Player));
        Assert.Equal(25f, Player.settings.Health);
        // With the potions gone, the swords remain, and they are not combat items.
        Assert.Empty(bag.combatInventory());
        // This ordinary potion sits ahead of the two unique ones added next, which stay separate
        // entries.
        bag.AddItem(potion);

        // Unique potions share the stack's ID: using the later one removes just that one.
        potion.GetComponent<Item>().uniqueItem = true;
        bag.AddItem(potion);
        bag.AddItem(potion);
        Item kept = bag.myInventory[^2];
        Assert.True(bag.UseItem(bag.myInventory[^1], Player));
        Do("wait 0.1");
        Assert.Equal(kept, bag.myInventory[^1]);

        // In combat the inventory holds only combat items, opens only on the player's turn and hides the spells.
        Until(() => Turn != null && Turn != Player, 120f);
        // During an enemy's turn, Tab opens nothing.
        Assert.DoesNotContain("InventoryLabel", Do("press Tab"));
        Until(() => Turn == Player);
        string screen = Do("press Tab", "wait 0.1");
        Assert.Contains("InventoryLabel: 1. Potion\n", screen);
        Assert.DoesNotContain("SpellLabel", screen);
    }

    [Fact]
    public void ExperienceLevelsUpPastTheThreshold()
    {
        NewGame();
        combatSettings me = Player.settings;
        AI goblin = Enemies[0];
        goblin.settings.experienceGain = 3f;
        me.Health = 5f;
        me.AddExperience(goblin);
        // Gaining from the goblin adds 4 experience but stays below the level-2 threshold, so
        // level and health are unchanged.
        Assert.Equal((4f, 1, 5f), (me.experience, me.Level, me.Health));
        me.AddExperience(Player);
        // Gaining from the player's own AI adds nothing.
        Assert.Equal(4f, me.experience);
        me.AddExperience(goblin);
        Assert.Equal(2, me.Level);
        Assert.True(me.curMaxHealth > 25f);
        // Levelling up raises the maximum health and refills health to it.
        Assert.Equal(me.curMaxHealth, me.Health);
        Assert.True(me.Attack > 4f && me.Defense > 3f && me.Magic > 1f);
        Assert.Contains("LevelLabel: Level up!", Do("wait 0.1"));
    }

    [Fact]
    public void MeleeDamageFollowsTheStats()
    {
        NewGame(seed: Fighting);
        // A reach of 1 waits for an enemy standing right next to the player.
        AI target = Strike("mouse 0", 1f);
        float before = target.settings.Health;
        Until(() => target.settings.Health < before, 1.5f);
        // Knight at level 1: ceil(1 * attack 4 / goblin defense 1).
        Assert.Equal(4f, before - target.settings.Health);
        Assert.Contains(Engine.All<ParticleSystem>(), p => p.gameObject.name == "Slash(Clone)");
    }

    [Fact]
    public void TurnsPassInListOrderAndWrap()
    {
        NewGame(seed: Fighting);
        Until(() => Turn != null);
        var order = new List<AI> { Turn };
        Until(() =>
        {
            if (Turn != null && Turn != order.Last())
            {
                List<AI> list = combatManager.combatEnemies;
                // Each new turn must belong to the next entry in the list, wrapping at the end;
                // for example, with 3 entries, the entry at index 2 is followed by index (2+1)%3 =
                // 0.
                Assert.Equal(list[(list.IndexOf(order.Last()) + 1) % list.Count], Turn);
                order.Add(Turn);
            }
            return order.Count(a => a == Player) == 3;
        }, 120f);
        Assert.Equal(Player, order[0]);
        // More than 3 turns in total shows that enemies acted between the player's turns.
        Assert.True(order.Count > 3);
    }

    [Fact]
    public void OneDayNightCycleAcrossLoads()
    {
        NewGame();
        dayNightCycle first = dayNightCycle.dayNightScript;
        generateTerrain level = IntoTravelTrigger();
        // Space confirms the travel at the trigger.
        Do("press Space");
        UntilReloaded(level);
        // After the load there is still exactly one cycle, and it is the same object as before.
        Assert.Equal(first, Engine.All<dayNightCycle>().Single());
        Assert.Equal(first, dayNightCycle.dayNightScript);
    }

    [Fact]
    public void AnIndoorLevelTurnsTheSunOff()
    {
        Start(Peaceful, "--scene", "Cave");
        Do("wait 1");
        Light sun = dayNightCycle.dayNightScript.sunLight;
        Assert.False(sun.gameObject.activeSelf);
        Assert.Equal(0f, sun.intensity);
    }

    [Fact]
    public void QualityOneDropsLightsAndHigherKeepsBoth()
    {
        NewGame(args: new[] { "--quality", "1" });
        GameObject torch = GameObject.Find("Torch");
        // The Unity objects convert to bool by whether the component exists: at quality 1 the
        // torch keeps its particles but has no light.
        Assert.Equal((false, true), ((bool)torch.light, (bool)torch.particleSystem));
        var chunks = Engine.All<MeshRenderer>().Where(m => m.gameObject.name.EndsWith("Chunk")).ToLookup(r => r.gameObject.name);
        Assert.All(chunks["TerrainChunk"], r => Assert.Equal((false, true), (r.castShadows, r.receiveShadows)));
        Assert.All(chunks["ObjectChunk"], r => Assert.Equal((true, false), (r.castShadows, r.receiveShadows)));

        // NewGame calls Start, which sets up a new data folder, so this run does not reuse the
        // first run's state.
        NewGame(args: new[] { "--quality", "2" });
        torch = GameObject.Find("Torch");
        Assert.Equal((true, true), ((bool)torch.light, (bool)torch.particleSystem));
        Assert.All(Engine.All<MeshRenderer>().Where(m => m.gameObject.name.EndsWith("Chunk")), r => Assert.True(r.castShadows && r.receiveShadows));
        Assert.NotEqual(FogMode.Linear, RenderSettings.fogMode);
    }

    [Fact]
    public void NoAtTheGameOverQuits()
    {
        NewGame(hero: 1, seed: Fighting);
        // The Mage gets no input in the fighting seed, so the test waits up to 300 seconds for the
        // game over screen.
        Until(() => Label("GameOverLabel") != null, 300f);
        Do("press N");
        Assert.True(Engine.quit);
    }
}
