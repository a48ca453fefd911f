/*
 * Plays the game end to end through the static helpers of Play. Each test starts the program,
 * either with Start or with NewGame for a level already loaded with a player. It feeds scripted
 * input as strings such as "press Space", "axis Vertical 1", "click Yes" and "wait 0.5", and polls
 * with Until until a condition holds. Do and Start return text that the tests search for "Name:
 * text" entries, and Label gives one label's text or null. The assertions then read live game
 * state through Engine.All, through the scripts' static fields (generateTerrain.terrainScript,
 * AI.player, combatManager.combatEnemies), and through PlayerPrefs and the saved level file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>One short test a job of ../shared/JOBS.md, played through the program's own scenes.</summary>
public class JobTests
{
    /// <summary>
    /// Expected ground height under grid column x, row z: depth curve x sampled at 9/64 of z, plus
    /// one. For example, Ground(8, 8) samples curve 8 at 1.125.
    /// </summary>
    static float Ground(int x, int z) => generateTerrain.terrainScript.depthCurves.animCurvesDepth[x].Evaluate(9f / 64f * z) + 1f;
    /// <summary>
    /// Reads through Camera.main, so it throws a NullReferenceException while no active camera is
    /// tagged MainCamera.
    /// </summary>
    static Transform OrbitTarget => Camera.main.GetComponent<MouseOrbit>().target;

    [Fact]
    public void BrowseCharacters()
    {
        // The choices run Mage, Knight, Ranger from the left, starting at Knight. The second A
        // still shows Mage, so stepping left stops at the end instead of wrapping. The two buttons
        // step the same way as A and D.
        Assert.Contains("CharacterLabel: Knight", Start());
        Assert.Contains("CharacterLabel: Mage", Do("press A"));
        Assert.Contains("CharacterLabel: Mage", Do("press A"));
        Assert.Contains("CharacterLabel: Knight", Do("wait 0.3", "press D"));
        Assert.Contains("CharacterLabel: Ranger", Do("wait 0.3", "press D"));
        Assert.Contains("CharacterLabel: Knight", Do("click ButtonLeft"));
        Assert.Contains("CharacterLabel: Ranger", Do("click ButtonRight"));
    }

    [Fact]
    public void StartNewGame()
    {
        Start();
        // Set before starting, so the check below shows that a new game puts the flag back to 0.
        PlayerPrefs.SetInt("Cave_generated", 1);
        // D moves from Knight to Ranger, the clone name asserted below, and Space starts the game.
        Do("press D", "press Space");
        Until(() => generateTerrain.hasGeneratedLevel && Player && Player.charMove.hasNewLocation);
        Do("wait 0.1");
        Assert.Equal("Forest", Application.loadedLevelName);
        Assert.Equal("Ranger(Clone)", AI.player.name);
        Assert.Equal(0, PlayerPrefs.GetInt("Cave_generated"));
        Vector3 p = Player.transform.position;
        // The player starts on grid cell (8, 8) at the Ground height to three decimals. The orbit
        // camera targets its look-at point from 10 units away.
        Assert.Equal((8f, 8f), (p.x, p.z));
        Assert.Equal(Ground(8, 8), p.y, 3);
        Assert.Equal(Player.cameraLookAt, OrbitTarget);
        Assert.Equal(10f, Vector3.Distance(Camera.main.transform.position, OrbitTarget.position), 3);
    }

    [Fact]
    public void GenerateTerrain()
    {
        Start();
        Do("press Space");
        var shown = new List<string>();
        // Records each new GeneratorLabel text in order of first appearance, so the progress must
        // run from chunk 1/16 to 16/16 and end on the finished message.
        Until(() =>
        {
            string text = Label("GeneratorLabel");
            if (text != null && !shown.Contains(text)) shown.Add(text);
            return generateTerrain.hasGeneratedLevel;
        });
        Assert.Equal("Generating Terrain Chunk 1/16", shown[0]);
        Assert.Contains("Generating Terrain Chunk 16/16", shown);
        Assert.Equal("Terrain Generated!", shown.Last());
        Assert.True(GameObject.Find("LoadInfo") == null);
        List<MeshFilter> chunks = Engine.All<MeshFilter>().Where(m => m.gameObject.name.EndsWith("Chunk")).ToList();
        // Both kinds of chunk, named with a Chunk ending, must sit on layer 9 and carry a
        // MeshCollider.
        Assert.All(chunks, c => Assert.Equal(9, c.gameObject.layer));
        Assert.All(chunks, c => Assert.True(c.GetComponent<MeshCollider>()));
        // The terrain chunk meshes together hold 64 * 64 * 8 = 32768 vertices.
        Assert.Equal(64 * 64 * 8, chunks.Where(c => c.gameObject.name == "TerrainChunk").Sum(c => c.sharedMesh.vertices.Length));
        Assert.True(File.Exists(Path.Combine(data, "Forest")));

        // Meadow blocks now carry two placers each. Travel to the level again through the trigger on
        // the right: the saved curves come back, and every block's two children reach the chunks.
        GameObject meadow = generateTerrain.terrainScript.heightPrefabSpawn[2];
        // Counted before the extra placer is added, so the last check expects twice this many
        // under terrain chunks.
        int placers = Engine.All<randomObjectBlockPlacement>().Count();
        Engine.makingAssets = true;
        // The new placer reuses the existing placer's randomObjectPlacement and is parented to the
        // meadow block, keeping its world pose as the parent setter does.
        new GameObject("Placer").Attach(new randomObjectBlockPlacement { randomObjectPlacement = meadow.GetComponentInChildren<randomObjectBlockPlacement>().randomObjectPlacement }).transform.parent = meadow.transform;
        Engine.makingAssets = false;
        // Keeps this level's generateTerrain, because after the reload terrainScript refers to the
        // new one and the curves are compared across the two.
        generateTerrain first = IntoTravelTrigger();
        Do("press Space");
        UntilReloaded(first);
        // Flattens every depth curve's keys in order on both sides, so a regenerated curve, or
        // curves in another order, fails the match.
        Assert.Equal(first.depthCurves.animCurvesDepth.SelectMany(c => c.keys), generateTerrain.terrainScript.depthCurves.animCurvesDepth.SelectMany(c => c.keys));
        Assert.Equal(2 * placers, Engine.All<randomObjectBlockPlacement>().Count(p => p.transform.parent.gameObject.name == "TerrainChunk"));
    }

    [Fact]
    public void PlaceRandomObjects()
    {
        NewGame();
        int placers = Engine.All<randomObjectBlockPlacement>().Count();
        // Each placed object counts as eight vertices of the merged ObjectChunk meshes.
        int placed = Engine.All<MeshFilter>().Where(m => m.gameObject.name == "ObjectChunk").Sum(m => m.sharedMesh.vertices.Length) / 8;
        // At least half of the placers, but not all of them, must place one; with 40 placers,
        // placed must lie in 20..39.
        Assert.InRange(placed, placers / 2, placers - 1);
        Assert.True(GameObject.Find("Foliage") == null);
        // No MeshFilter may remain on a (Clone) object, only on the merged chunks counted above.
        Assert.DoesNotContain(Engine.All<MeshFilter>(), m => m.gameObject.name.EndsWith("(Clone)"));
    }

    [Fact]
    public void KeepCharactersOnTheGround()
    {
        NewGame();
        // Walks right for 0.9 seconds of input and then 0.1 with none, which must take x from 8 to
        // somewhere in 10..10.5.
        Do("axis Horizontal 1", "wait 0.9", "axis Horizontal 0", "wait 0.1");
        Vector3 p = Player.transform.position;
        Assert.InRange(p.x, 10f, 10.5f);
        // Between cells 10 and 11, the height must lie between the two columns' Ground values at
        // row 8, with 0.01 of slack.
        Assert.InRange(p.y, Math.Min(Ground(10, 8), Ground(11, 8)) - 0.01f, Math.Max(Ground(10, 8), Ground(11, 8)) + 0.01f);
        // Every enemy must have a placement and stay inside the 64 by 64 grid, with y from -4 up
        // to just under 6.
        foreach (AI enemy in Enemies)
        {
            Vector3 e = enemy.transform.position;
            Assert.True(enemy.charMove.hasNewLocation);
            Assert.InRange(e.x, 0f, 63f);
            Assert.InRange(e.z, 0f, 63f);
            Assert.InRange(e.y, -4f, 5.99f);
        }
    }

    [Fact]
    public void WalkThePlayer()
    {
        NewGame();
        Vector3 start = Player.transform.position;
        // 0.8 seconds forward must add 2 to z to one decimal, a speed of 2.5 a second, and leave x
        // unchanged.
        Do("axis Vertical 1", "wait 0.8");
        Assert.True(Player.GetComponent<Animator>().GetBool("Movement"));
        Assert.Equal(start.x, Player.transform.position.x, 3);
        Assert.Equal(start.z + 2f, Player.transform.position.z, 1);

        // The camera turned a quarter round: forward is now +x, and the player turns that way.
        Do("axis Vertical 0", "axis Mouse X 1", "wait 0.6", "axis Mouse X 0", "axis Vertical 1", "wait 1");
        // One second at that same 2.5 a second adds 2.5 to x. The player's yaw may trail the full
        // 90 degrees by up to 5.
        Assert.Equal(start.x + 2.5f, Player.transform.position.x, 1);
        Assert.InRange(Player.transform.eulerAngles.y, 85f, 90f);

        // No walking while the inventory is open, nor while an item is in use.
        Do("press Tab");
        Vector3 stop = Player.transform.position;
        Do("wait 0.5");
        // Vertical stays at 1 throughout, so only the open inventory holds the player still.
        Assert.Equal(stop, Player.transform.position);
        Assert.False(Player.GetComponent<Animator>().GetBool("Movement"));
        // Space uses the selected item and Tab closes the inventory. The player must still be
        // standing after 1.5 seconds, but moving within one more second.
        Do("press Space", "press Tab", "wait 1.5");
        Assert.Equal(stop, Player.transform.position);
        Do("wait 1");
        Assert.NotEqual(stop, Player.transform.position);
    }

    [Fact]
    public void OrbitTheCamera()
    {
        NewGame();
        // 0.6 seconds of Mouse X swings the camera's yaw by 90 degrees, and it stays 10 units from
        // the target.
        Do("axis Mouse X 1", "wait 0.6", "axis Mouse X 0");
        Transform cam = Camera.main.transform;
        Assert.Equal(90f, cam.eulerAngles.y, 1);
        Assert.Equal(10f, Vector3.Distance(cam.position, OrbitTarget.position), 3);
        // Looking along +x at a 20 degree pitch puts the camera 10 * cos 20° ≈ 9.397 behind the
        // target on x.
        Assert.Equal(OrbitTarget.position.x - 10f * (float)Math.Cos(20 * Mathf.Deg2Rad), cam.position.x, 2);
        // Two seconds each way reach the pitch limits: 80 one way, and 340 the other, which is -20
        // read in the 0..360 range of eulerAngles.
        Do("axis Mouse Y -1", "wait 2");
        Assert.Equal(80f, cam.eulerAngles.x, 1);
        Do("axis Mouse Y 1", "wait 2");
        Assert.Equal(340f, cam.eulerAngles.x, 1);
    }

    /// <summary>
    /// Text of the first alert marker under the AI, or null when none is active, since
    /// GetComponentsInChildren skips inactive objects by default.
    /// </summary>
    static string MarkerAbove(AI ai) => ai.gameObject.GetComponentsInChildren<alertStatusUpdate>().Select(m => m.GetComponent<TextMesh>().text).FirstOrDefault();

    [Fact]
    public void EnemyBehaviour()
    {
        NewGame(seed: Fighting);
        AI enemy = null;
        // Polls until some enemy shows "?", and the assignment inside the condition keeps that
        // enemy.
        Until(() => (enemy = Enemies.FirstOrDefault(e => MarkerAbove(e) == "?")) != null);
        Vector3 seen = enemy.transform.position;
        Until(() => combatManager.combatEnemies.Contains(enemy));
        // When it joins combat, it must be within its combatRadius and closer to the player than
        // where it was first noticed.
        Assert.True(Vector3.Distance(enemy.transform.position, Player.transform.position) < enemy.combatRadius);
        Assert.True(Vector3.Distance(enemy.transform.position, Player.transform.position) < Vector3.Distance(seen, Player.transform.position));
        Assert.Equal("!", MarkerAbove(enemy));
        Do("wait 2.1");
        Assert.Null(MarkerAbove(enemy));

        // Past fleeRadius the enemy gives up and goes idle.
        enemy.fleeRadius = 0f;
        Until(() => !combatManager.combatEnemies.Contains(enemy));
        Assert.Equal("...", MarkerAbove(enemy));
    }

    [Fact]
    public void TurnBasedCombat()
    {
        NewGame(hero: 1, seed: Fighting);
        // The timer label appears on the player's turn, and one second of waiting must lower it by
        // 1, within 0.1.
        Until(() => Label("TimerLabel") != null);
        Assert.Equal(Player, Turn);
        float left = float.Parse(Label("TimerLabel"));
        Do("wait 1");
        Assert.InRange(float.Parse(Label("TimerLabel")), left - 1.1f, left - 0.9f);
        // E and Q step the selected spell forward and back: Frost, then Fireball, then Frost
        // again.
        Assert.Contains("SpellLabel: Frost", Do("press E"));
        Assert.Contains("SpellLabel: Fireball", Do("press E"));
        Assert.Contains("SpellLabel: Frost", Do("press Q"));

        // The next turn is the first enemy's; the camera follows it and the spell panel hides.
        AI next = combatManager.combatEnemies[1];
        Until(() => Turn == next);
        Assert.Equal(next.transform, OrbitTarget);
        Assert.True(GameObject.Find("SpellPanel") == null);
        float health = Player.settings.Health;
        // The enemy's attack must take exactly 2 from the player's health, with up to 120 seconds
        // allowed for it.
        Until(() => Player.settings.Health < health, 120f);
        Assert.Equal(2f, health - Player.settings.Health);

        // Frost, picked above: ceil(level 1 * damage 2 * magic 4 / defense 1) = 8.
        AI hit = Strike("mouse 1", 3f);
        Assert.Equal(Player.cameraLookAt, OrbitTarget);
        // Within 3.1 seconds the struck enemy must be at 10 - 8 = 2 health, with a Frost effect
        // spawned.
        Until(() => hit.settings.Health < 10f, 3.1f);
        Assert.Equal(2f, hit.settings.Health);
        Assert.Contains(Engine.All<ParticleSystem>(), p => p.gameObject.name == "Frost(Clone)");

        // An enemy with three effects, on a long turn: a spell that rolls the third hurts too.
        GameObject[] fx = next.settings.combatFX;
        next.settings.combatFX = new[] { fx[0], fx[1], fx[1] };
        next.combatTimer = 60f;
        // Waits for an enemy attack with attackType -1 and selectedSpell of 3 or more while the
        // player lives. The assignment in the condition stores the player's health at that moment,
        // and the next wait then needs a loss within 3.1 seconds.
        Until(() => next.settings.attackType == -1 && next.settings.selectedSpell >= 3f && (health = Player.settings.Health) > 0f, 120f);
        Until(() => Player.settings.Health < health, 3.1f);
    }

    [Fact]
    public void AnEnemyDies()
    {
        NewGame(hero: 1, seed: Fighting);
        AI dead = Strike("mouse 1", 3f);
        // The enemy's shield and weapon flags and the inventory total are taken before it dies.
        bool shield = dead.shield, weapon = dead.weapon;
        int items = Player.thisInventory.myInventory.Sum(i => i.amount);
        // dead == null holds once the enemy is destroyed, because Object equality treats a
        // destroyed object as null.
        Until(() => dead == null, 4f);
        int loot = Player.thisInventory.myInventory.Sum(i => i.amount) - items;
        // The loot label must show exactly when a single item was gained.
        Assert.Equal(loot == 1, Label("LootLabel") != null);
        // The kill raises the player to level 2 and refills health to the new maximum.
        Assert.Equal(2, Player.settings.Level);
        Assert.Equal(Player.settings.curMaxHealth, Player.settings.Health);
        Assert.True(Player.settings.Attack > 2f);
        Assert.Equal("Level up!", Label("LevelLabel"));
        Do("wait 4.1");
        Assert.Null(Label("LevelLabel"));
        // Exactly one ragdoll is left, carrying the same shield and weapon the enemy had.
        ragdollWeapons ragdoll = Engine.All<ragdollWeapons>().Single();
        Assert.Equal((shield, weapon), ((bool)ragdoll.shield, (bool)ragdoll.weapon));
    }

    [Fact]
    public void ThePlayerDies()
    {
        // Without the menu clearing the level flag, the new game hangs; the task shows it as a failure.
        Task game = Task.Run(() =>
        {
            NewGame(hero: 1, seed: Fighting);
            Until(() => Label("GameOverLabel") != null, 300f);
            Assert.True(Player == null);
            Assert.True(GameObject.Find("CombatPanel") == null);
            // Yes on the game over screen returns to the main menu, and from there Space must
            // start a fresh game with the player on the ground again.
            Do("click Yes", "wait 0.5");
            Assert.Equal("MainMenu", Application.loadedLevelName);
            Do("press Space");
            Until(() => generateTerrain.hasGeneratedLevel && Player && Player.charMove.hasNewLocation);
            Do("wait 0.1");
            Assert.Equal(Ground(8, 8), Player.transform.position.y, 3);
        });
        // Wait returns false after two minutes and fails with the message, even though the task
        // may still be running. GetResult rethrows any assertion failure from inside the task as
        // itself, not wrapped in an AggregateException.
        Assert.True(game.Wait(TimeSpan.FromMinutes(2)), "the new game hangs");
        game.GetAwaiter().GetResult();
    }

    [Fact]
    public void UseTheInventory()
    {
        NewGame();
        // Tab opens the inventory on its first entry, two potions; E selects the sword and Space
        // equips it.
        Assert.Contains("InventoryLabel: 1. Potion (2x)", Do("press Tab", "wait 0.1"));
        Assert.Contains("InventoryLabel: 2. Sword", Do("press E"));
        Assert.Contains("InventoryLabel: 2. Sword [equipped]", Do("press Space", "wait 0.1"));
        Item sword = Player.thisInventory.myInventory[1];
        // Equipping sets AttackBonus to the sword's equipStrength.
        Assert.Equal(sword.equipStrength, Player.settings.AttackBonus);
        Player.settings.Health = 12f;
        // Q goes back to the potions and Space drinks one: health rises from 12 to 17, the stack
        // drops to one, and one Sparkle effect appears.
        Assert.Contains("InventoryLabel: 1. Potion\n", Do("press Q", "press Space", "wait 0.1"));
        Assert.Equal(17f, Player.settings.Health);
        Assert.Single(Engine.All<ParticleSystem>(), p => p.gameObject.name == "Sparkle(Clone)");
        // Drinking the last potion raises health to 22 and removes the entry, so the sword moves
        // up to first place.
        Assert.Contains("InventoryLabel: 1. Sword [equipped]", Do("press Space", "wait 0.1"));
        Assert.Equal(22f, Player.settings.Health);
    }

    [Fact]
    public void ReadTheStats()
    {
        NewGame();
        // O shows the stats label, and a second O hides it again.
        Assert.Contains("StatsLabel: Str: 4 Mag: 1 Def: 3 Health: 25/25 Level: 1", Do("press O"));
        Assert.DoesNotContain("StatsLabel", Do("press O"));
    }

    [Fact]
    public void ReadADialog()
    {
        NewGame();
        Do("wait 1", "axis Vertical 1");
        Until(() => Label("DialogLabel") != null);
        Assert.Equal("Old man: The woods are not safe.", Label("DialogLabel"));
        Vector3 player = Player.transform.position, enemy = Enemies[0].transform.position;
        // While the dialog is open, Space steps through its lines, and neither the player nor the
        // first enemy moves on x or z, even with Vertical held at 1.
        Assert.Contains("DialogLabel: Old man: Goblins roam past the hills.", Do("wait 1", "press Space", "wait 0.1"));
        Assert.Equal((player.x, player.z), (Player.transform.position.x, Player.transform.position.z));
        Assert.Equal((enemy.x, enemy.z), (Enemies[0].transform.position.x, Enemies[0].transform.position.z));
        Assert.Contains("DialogLabel: Old man: Take care, traveller.", Do("press Space", "wait 0.1"));
        // Space on the last line closes the dialog, after which the walk carries the player
        // further along z.
        Assert.DoesNotContain("DialogLabel", Do("press Space", "wait 0.1"));
        Assert.True(Player.transform.position.z > player.z);
    }

    [Fact]
    public void FireAnEventTrigger()
    {
        NewGame();
        // Space inside the travel trigger spawns its event, one at a time: the level loads again.
        generateTerrain level = IntoTravelTrigger();
        // Two Space presses must still leave only one levelLoadScript.
        Do("press Space", "press Space");
        Assert.Single(Engine.All<levelLoadScript>());
        UntilReloaded(level);

        // Walking into the once-only trigger ahead spawns the dialog, and the trigger is gone.
        GameObject once = GameObject.Find("Dialog Trigger");
        // Found before the walk, so the check below is on this same object being destroyed.
        Do("wait 1", "axis Vertical 1");
        Until(() => Engine.All<DialogTrigger>().Any());
        Do("wait 0.1");
        Assert.True(once == null);
    }

    [Fact]
    public void DayAndNight()
    {
        Start();
        dayNightCycle cycle = dayNightCycle.dayNightScript;
        // The list starts with the phase at the very start, and Until appends each change after
        // it.
        var phases = new List<DayPhase> { cycle.dayPhases };
        Do("wait 25");
        // After 25 seconds it is day: sun intensity 0.6, full blue, a skybox tint equal to the sun
        // colour, and fog ending at 80.
        Assert.Equal(DayPhase.Day, cycle.dayPhases);
        Assert.Equal(0.6f, cycle.sunLight.intensity, 2);
        Assert.Equal(1f, cycle.sunLight.color.b, 2);
        Assert.Equal(cycle.sunLight.color, cycle.SkyboxUpdate.GetColor("_Tint"));
        Assert.Equal(80f, RenderSettings.fogEndDistance, 0);
        Until(() =>
        {
            if (phases.Last() != cycle.dayPhases) phases.Add(cycle.dayPhases);
            return phases.Count == 5;
        }, 80f);
        // So the run starts at Dawn, and a full round of Day, Dusk, Night and Dawn must follow
        // within 80 seconds.
        Assert.Equal(new[] { DayPhase.Dawn, DayPhase.Day, DayPhase.Dusk, DayPhase.Night, DayPhase.Dawn }, phases);
        Assert.Single(Engine.All<dayNightCycle>());
    }

    [Fact]
    public void Music()
    {
        Start(7);
        MusicManager manager = MusicManager.audioManager.GetComponent<MusicManager>();
        AudioSource Song(int i) => manager.songs[i].GetComponent<AudioSource>();
        // Song 0 plays at full volume at the menu. After the level loads, song 1 takes over, and
        // once combat starts, song 2 does; each time, the song before must have stopped.
        Assert.Contains("song 0 playing at volume 1.00", Do("wait 2"));
        Do("press Space");
        Until(() => generateTerrain.hasGeneratedLevel);
        Do("wait 1.5");
        Assert.Equal(1f, Song(1).volume, 2);
        Assert.False(Song(0).isPlaying);
        Until(() => Label("TimerLabel") != null);
        Do("wait 2");
        Assert.Equal(1f, Song(2).volume, 2);
        Assert.False(Song(1).isPlaying);
        // After the level change there is still one MusicManager, and the static audioManager
        // refers to that same one.
        Assert.Single(Engine.All<MusicManager>());
        Assert.Equal(manager.gameObject, MusicManager.audioManager);
    }

    [Fact]
    public void NameLabels()
    {
        NewGame(seed: Fighting);
        string[] firstNames = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "firstNames.txt"));
        string[] lastNames = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "lastNames.txt"));
        TextMesh Name(AI ai) => ai.gameObject.GetComponentInChildren<nameRotateUpdate>().GetComponent<TextMesh>();
        // The player's name label must be a first name from firstNames.txt and a last name from
        // lastNames.txt, separated by a space.
        string[] words = Name(Player).text.Split(' ');
        Assert.Contains(words[0], firstNames);
        Assert.Contains(words[1], lastNames);
        Until(() => Player.isInCombat);
        Do("wait 0.1");
        // In combat the label gains a health line, 25/25 at full health.
        Assert.EndsWith("\nHealth: 25/25", Name(Player).text);
        Do("wait 2");
        // First throws if no enemy is more than 20 units from the camera.
        AI far = Enemies.First(e => Vector3.Distance(Camera.main.transform.position, e.transform.position) > 20f);
        // The player's label is fully opaque and the far enemy's is fully faded; reading material
        // gives each renderer its own copy.
        Assert.Equal(1f, Name(Player).renderer.material.color.a, 2);
        Assert.Equal(0f, Name(far).renderer.material.color.a, 2);
    }

    [Fact]
    public void GraphicsQuality()
    {
        // Quality 0 strips the torch's light and particles, the object chunks' colliders and every
        // chunk's shadows, and after a short wait it switches to linear fog starting at 5.
        NewGame(args: new[] { "--quality", "0" });
        GameObject torch = GameObject.Find("Torch");
        Assert.False(torch.light);
        Assert.False(torch.particleSystem);
        Assert.All(Engine.All<MeshFilter>().Where(m => m.gameObject.name == "ObjectChunk"), c => Assert.False(c.GetComponent<MeshCollider>()));
        Assert.All(Engine.All<MeshRenderer>().Where(m => m.gameObject.name.EndsWith("Chunk")), r => Assert.False(r.castShadows || r.receiveShadows));
        Do("wait 0.1");
        Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
        Assert.Equal(5f, RenderSettings.fogStartDistance);
    }

    [Fact]
    public void QuickStartWithARandomCharacter()
    {
        // Starting straight in the Forest scene skips the menu. The player must be one of the
        // three listed, the spawn marker must be gone, and exactly one AI must be the player.
        Start(Peaceful, "--scene", "Forest");
        Until(() => Player && Player.charMove.hasNewLocation);
        Assert.Contains(AI.player.name, new[] { "Knight(Clone)", "Mage(Clone)", "Rogue(Clone)" });
        Assert.True(GameObject.Find("Player Spawn") == null);
        Assert.Single(Engine.All<AI>(), a => a.isPlayer);
    }
}
