// The scenes and prefabs a Unity scene file would hold, built in code with placeholder art: one cube
// mesh and plain materials. "MainMenu", the level "Forest" and its indoor twin "Cave".
using System;
using System.IO;
using UnityEngine;

static class Scenes
{
    /// <summary>
    /// Index i of this array, row i of heroStats and heroes[i] all describe the same hero; index 0
    /// is also the menu label's starting text.
    /// </summary>
    static readonly string[] heroNames = { "Knight", "Mage", "Rogue", "Ranger" };
    // Attack, Defense, Magic, Health of each hero.
    static readonly float[,] heroStats = { { 4, 3, 1, 25 }, { 2, 1.5f, 4, 15 }, { 3.5f, 2, 2, 18 }, { 3, 2, 3, 20 } };
    /// <summary>
    /// The spawn point of every character, and the base for both trigger positions in Level: the
    /// dialog trigger sits 4 units along +z and the travel trigger 4 units along +x.
    /// </summary>
    public static readonly Vector3 start = new Vector3(8, 0, 8);

    /// <summary>
    /// Built once by BuildPrefabs and shared by every scene built afterwards.
    /// </summary>
    static GameObject[] heroes, blocks, spawnList;
    static GameObject levelLoad, dialog;
    /// <summary>
    /// True only when the program starts in a level; it makes the first Level build add a random
    /// player spawn, and Level clears it so later loads do not.
    /// </summary>
    static bool quickStart;

    public static void Register(string first)
    {
        quickStart = first != "MainMenu";
        // While the flag is set, new objects are prefabs: they are left out of the scene, are
        // never awoken, and survive level loads, so they act only as originals to copy.
        Engine.makingAssets = true;
        BuildPrefabs();
        Engine.makingAssets = false;
        // Each builder runs on every load of its scene, so each load makes fresh scene objects
        // around the same prefabs.
        Engine.RegisterScene("MainMenu", Menu);
        Engine.RegisterScene("Forest", () => Level(false));
        Engine.RegisterScene("Cave", () => Level(true));
    }

    /// <summary>
    /// The parent is set before the position, so 'at' is relative to the parent, or to the world
    /// when there is no parent.
    /// </summary>
    static GameObject Make(string name, GameObject parent, Vector3 at, params Component[] parts)
    {
        var go = new GameObject(name);
        if (parent) go.transform.parent = parent.transform;
        go.transform.localPosition = at;
        foreach (Component c in parts) go.Attach(c);
        return go;
    }

    static Mesh Cube()
    {
        var mesh = new Mesh();
        var v = new Vector3[8];
        // Bits 0, 1 and 2 of i choose x, y and z as -0.5 or +0.5, so i = 5 (binary 101) gives
        // (0.5, -0.5, 0.5): a unit cube centred on the origin.
        for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
        mesh.vertices = v;
        // Twelve triangles, two for each face of the cube.
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        return mesh;
    }

    /// <summary>
    /// Every solid shares the one cube mesh but gets its own material, named after the object.
    /// </summary>
    static GameObject Solid(string name, Mesh cube) =>
        Make(name, null, Vector3.zero, new MeshFilter { sharedMesh = cube }, new MeshRenderer { sharedMaterial = new Material { name = name } });

    /// <summary>
    /// A half-second particle burst; spellDamageFX with that damage is added only when magicDamage
    /// is above zero, so Slash carries no magic damage.
    /// </summary>
    static GameObject Effect(string name, float magicDamage = 0f)
    {
        GameObject fx = Make(name, null, Vector3.zero, new ParticleSystem { duration = 0.5f, startLifetime = 0.5f });
        if (magicDamage > 0f) fx.Attach(new spellDamageFX { MagicAttackDamage = magicDamage });
        return fx;
    }

    static void BuildPrefabs()
    {
        string dir = AppContext.BaseDirectory;
        // The name lists are read from files beside the executable; if one is missing,
        // File.ReadAllText throws during Register, before any scene is built.
        var firstNames = new TextAsset(File.ReadAllText(Path.Combine(dir, "firstNames.txt")));
        var lastNames = new TextAsset(File.ReadAllText(Path.Combine(dir, "lastNames.txt")));
        Mesh cube = Cube();
        GameObject[] markers = new GameObject[3];
        string[] signs = { "...", "?", "!" };
        // Three alert markers showing "...", "?" and "!" in index order; the one array is shared
        // by every character.
        for (int i = 0; i < 3; i++)
            markers[i] = Make("Marker", null, Vector3.zero, new TextMesh { text = signs[i] }, new alertStatusUpdate());

        GameObject slash = Effect("Slash");
        GameObject potion = Make("Potion", null, Vector3.zero, new Item { itemName = "Potion", itemID = 1, combatItem = true, healthAdd = 5, ItemEffect = Effect("Sparkle") });
        GameObject sword = Make("Sword", null, Vector3.zero, new Item { itemName = "Sword", itemID = 2, uniqueItem = true, isEquipment = true, equipStrength = 2, equipDefense = 1 });

        // Builds one character at start: an AI with the shared markers and no loot, combat stats
        // with its effects, movement, a controller and an animator, plus a "Name" child 2.2 units
        // up that generates its shown name from the two lists.
        GameObject Character(string name, int layer, GameObject[] fx, string[] fxNames)
        {
            GameObject body = Make(name, null, start, new AI { alertStates = markers, randomLootDrop = new GameObject[0] },
                new combatSettings { combatFX = fx, namesFX = fxNames }, new characterMovement(), new CharacterController(), new Animator());
            body.layer = layer;
            Make("Name", body, new Vector3(0, 2.2f, 0), new TextMesh(), new MeshRenderer { sharedMaterial = new Material() },
                new nameRotateUpdate { firstNames = firstNames, lastNames = lastNames });
            return body;
        }

        heroes = new GameObject[4];
        // Spell effects pair by index with the names passed below: 0 Melee (Slash), 1 Fireball (3
        // damage), 2 Frost (2 damage).
        GameObject[] spells = { slash, Effect("Fireball", 3f), Effect("Frost", 2f) };
        for (int i = 0; i < 4; i++)
        {
            // Heroes go on layer 8 and the goblin on layer 11.
            GameObject hero = heroes[i] = Character(heroNames[i], 8, spells, new[] { "Melee", "Fireball", "Frost" });
            hero.tag = "Player";
            var ai = hero.GetComponent<AI>();
            ai.isPlayer = true;
            // The camera's look-at point, a child 1.5 units above the hero's origin.
            ai.cameraLookAt = Make("LookAt", hero, new Vector3(0, 1.5f, 0)).transform;
            // The same inventory component is referenced from the AI and attached to an
            // "Inventory" child; it starts with two potions and a sword.
            ai.thisInventory = new inventory { startInventory = new[] { potion, potion, sword } };
            Make("Inventory", hero, Vector3.zero, ai.thisInventory);
            var st = hero.GetComponent<combatSettings>();
            // A range of 1 to 1 keeps every hero at level 1.
            st.randomLevelRange = new Vector2(1, 1);
            st.Attack = heroStats[i, 0];
            st.Defense = heroStats[i, 1];
            st.Magic = heroStats[i, 2];
            st.Health = heroStats[i, 3];
        }

        // Death ragdoll whose shield and weapon sit at the same local offsets as the goblin's own
        // shield and weapon.
        GameObject ragdoll = Make("Ragdoll", null, Vector3.zero, new Rigidbody());
        ragdoll.Attach(new ragdollWeapons
        {
            shield = Make("Shield", ragdoll, new Vector3(-0.5f, 1, 0), new Rigidbody()),
            weapon = Make("Weapon", ragdoll, new Vector3(0.5f, 1, 0), new Rigidbody())
        });
        GameObject goblin = Character("Goblin", 11, new[] { slash, Effect("Curse", 2f) }, new[] { "Melee", "Curse" });
        goblin.tag = "Enemy";
        var goblinAI = goblin.GetComponent<AI>();
        goblinAI.randomLootDrop = new[] { potion, sword, null };
        goblinAI.deathRagdoll = ragdoll;
        goblinAI.shield = Make("Shield", goblin, new Vector3(-0.5f, 1, 0));
        goblinAI.weapon = Make("Weapon", goblin, new Vector3(0.5f, 1, 0));
        var goblinStats = goblin.GetComponent<combatSettings>();
        // Goblins roll a level from the range 1 to 2 and give 5 experience.
        goblinStats.randomLevelRange = new Vector2(1, 2);
        goblinStats.experienceGain = 5;
        // Three references to the one goblin prefab.
        spawnList = new[] { goblin, goblin, goblin };

        // Tree, Bush and a null entry make up the placement choices; the placer is parented under
        // blocks[2] (Meadow), so it belongs to that block.
        GameObject placer = Make("Placer", null, Vector3.zero, new randomObjectBlockPlacement
        {
            randomObjectPlacement = new[] { Solid("Tree", cube), Solid("Bush", cube), null }
        });
        // This order is the order handed to the terrain generator as heightPrefabSpawn.
        string[] grounds = { "Peak", "Hill", "Meadow", "Shore" };
        blocks = new GameObject[4];
        for (int i = 0; i < 4; i++) blocks[i] = Solid(grounds[i], cube);
        placer.transform.parent = blocks[2].transform;

        levelLoad = Make("LevelLoad", null, Vector3.zero, new levelLoadScript { levelName = "Forest", playerPos = start, mainMusicID = 1 });
        dialog = Make("Dialog", null, Vector3.zero, new DialogTrigger
        {
            dialogStrings = new[] { "Old man: The woods are not safe.", "Old man: Goblins roam past the hills.", "Old man: Take care, traveller." }
        });
    }

    /// <summary>What both scenes hold: the camera, the music and the day-night cycle.</summary>
    static void Common(float pitch)
    {
        // The camera is tagged MainCamera so Camera.main finds it; pitch is 0 in the menu and 20
        // in levels.
        RenderSettings.fog = true;
        GameObject cam = Make("Main Camera", null, new Vector3(0, 2, -10), new Camera(), new MouseOrbit());
        cam.tag = "MainCamera";
        cam.transform.rotation = Quaternion.Euler(pitch, 0, 0);
        GameObject music = Make("Music", null, Vector3.zero);
        var songs = new GameObject[3];
        // All three songs start at volume 0.
        for (int i = 0; i < 3; i++) songs[i] = Make("Song" + i, music, Vector3.zero, new AudioSource { volume = 0f });
        music.Attach(new MusicManager { songs = songs });
        GameObject sun = Make("Sun", null, Vector3.zero);
        sun.Attach(new dayNightCycle { sunLight = Make("Sunlight", sun, Vector3.zero, new Light()).GetComponent<Light>(), SkyboxUpdate = new Material { name = "Skybox" } });
    }

    static void Menu()
    {
        Common(0);
        GameObject label = Make("CharacterLabel", null, Vector3.zero, new UILabel { text = heroNames[0] });
        Make("Menu", null, Vector3.zero, new MainMenuSelection
        {
            characterList = heroes,
            characterNames = heroNames,
            characterLabel = label,
            buttonLeft = Make("ButtonLeft", null, Vector3.zero),
            buttonRight = Make("ButtonRight", null, Vector3.zero),
            levelLoad = levelLoad
        });
    }

    /// <summary>
    /// Makes an inactive panel under ui with one label child and returns the label through 'label';
    /// the screen lists only active labels, so the panel shows only once a script activates it.
    /// </summary>
    static GameObject Panel(GameObject ui, string panelName, string labelName, out UILabel label, string text = "")
    {
        GameObject panel = Make(panelName, ui, Vector3.zero);
        label = new UILabel { text = text };
        Make(labelName, panel, Vector3.zero, label);
        panel.SetActive(false);
        return panel;
    }

    static void Level(bool indoor)
    {
        Common(20);
        GameObject ui = Make("UI", null, Vector3.zero);
        var ux = new UISettings();
        ux.combatUI = Panel(ui, "CombatPanel", "TimerLabel", out ux.timerLabel);
        ux.dialogUI = Panel(ui, "DialogPanel", "DialogLabel", out ux.dialogLabel);
        ux.inventoryUI = Panel(ui, "InventoryPanel", "InventoryLabel", out ux.inventoryLabel);
        ux.statsUI = Panel(ui, "StatsPanel", "StatsLabel", out ux.statsLabel);
        ux.spellUI = Panel(ui, "SpellPanel", "SpellLabel", out ux.spellLabel);
        ux.inventoryLabelStats = new UILabel();
        Make("InventoryStats", ux.inventoryUI, Vector3.zero, ux.inventoryLabelStats);
        // The game-over, loot and level-up labels keep their fixed texts, so their label
        // references are discarded.
        ux.gameOverUI = Panel(ui, "GameOverPanel", "GameOverLabel", out _, "You died. Play again? Y / N");
        ux.gameOverYes = Make("Yes", ux.gameOverUI, Vector3.zero);
        ux.gameOverNo = Make("No", ux.gameOverUI, Vector3.zero);
        ux.lootUI = Panel(ui, "LootPanel", "LootLabel", out _, "Loot found!");
        ux.levelUI = Panel(ui, "LevelPanel", "LevelLabel", out _, "Level up!");
        ui.Attach(ux);

        GameObject loadInfo = Make("LoadInfo", ui, Vector3.zero, new TweenPosition { enabled = false });
        GameObject generatorLabel = Make("GeneratorLabel", loadInfo, Vector3.zero, new UILabel());
        // The generator gets its own copy of the blocks list; overrideDayNightCycle is set only
        // for the indoor Cave.
        Make("Terrain Generator", null, Vector3.zero, new generateTerrain
        {
            UIGeneratorData = generatorLabel,
            UILoadInfo = loadInfo,
            heightPrefabSpawn = new System.Collections.Generic.List<GameObject>(blocks),
            overrideDayNightCycle = indoor
        });
        Make("Combat Manager", null, Vector3.zero, new combatManager { spawnList = new System.Collections.Generic.List<GameObject>(spawnList) });
        // A 2 by 40 by 2 trigger box 4 units along +z from start; it fires the dialog once, with a
        // level delay of 1.
        Make("Dialog Trigger", null, start + new Vector3(0, 0, 4), new BoxCollider { isTrigger = true, size = new Vector3(2, 40, 2) },
            new EventTrigger { triggerOnce = true, triggerEvent = dialog, levelDelayTrigger = 1f });
        // A trigger box 4 units along +x from start that fires the level load when Space is
        // pressed inside it.
        Make("Travel Trigger", null, start + new Vector3(4, 0, 0), new BoxCollider { isTrigger = true, size = new Vector3(2, 40, 2) },
            new EventTrigger { triggerOnSpacebar = true, triggerEvent = levelLoad });
        Make("Torch", null, start + new Vector3(-2, 0, -2), new Light(), new ParticleSystem(), new qualitySetup());
        if (quickStart)
            Make("Player Spawn", null, Vector3.zero, new randomizedPlayerSpawn { randomChar = new[] { heroes[0], heroes[1], heroes[2] } });
        // Cleared after the first level build, so a later load of Forest or Cave adds no spawn.
        quickStart = false;
    }
}
