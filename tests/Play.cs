using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scripts keep state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program and types its commands, as a player does.</summary>
static class Play
{
    public const int Peaceful = 1, Fighting = 3;
    public static string data;

    public static string Start(int seed = Peaceful, params string[] args)
    {
        data = Path.Combine(Path.GetTempPath(), "rpg-tests", Guid.NewGuid().ToString("N"));
        Game.Start(new[] { "--seed", seed.ToString(), "--data", data }.Concat(args).ToArray());
        return Game.Screen();
    }

    public static string Do(params string[] commands)
    {
        string screen = null;
        foreach (string c in commands) screen = Game.Run(c);
        return screen;
    }

    /// <summary>Runs frames until done holds; fails after the given game time.</summary>
    public static void Until(Func<bool> done, float seconds = 60f)
    {
        for (float t = 0f; !done(); t += Game.Step)
        {
            Assert.True(t < seconds, "timed out");
            Game.Run($"wait {Game.Step}");
        }
    }

    /// <summary>From the menu, picks hero (0 Knight, 1 Mage, 2 Rogue, 3 Ranger) and starts a game.</summary>
    public static void NewGame(int hero = 0, int seed = Peaceful, params string[] args)
    {
        Start(seed, args);
        for (int i = 0; i < hero; i++) Do("press A", "wait 0.3");
        Do("press Space");
        Until(() => generateTerrain.hasGeneratedLevel && Player && Player.charMove.hasNewLocation);
    }

    public static AI Player => AI.playerAI;
    public static List<AI> Enemies => Engine.All<AI>().Where(a => !a.isPlayer).ToList();
    public static AI Turn => combatManager.combatEnemies.FirstOrDefault(a => a.combatTurn);
    public static string Label(string name) => GameObject.Find(name)?.GetComponent<UILabel>().text;

    /// <summary>Walks from the start into the travel trigger on the right; returns the level's generator.</summary>
    public static generateTerrain IntoTravelTrigger()
    {
        Do("axis Horizontal 1");
        Until(() => Player.transform.position.x > 11.5f);
        Do("axis Horizontal 0");
        return generateTerrain.terrainScript;
    }

    /// <summary>Runs frames until the level has loaded again and placed the player on its terrain.</summary>
    public static void UntilReloaded(generateTerrain before) =>
        Until(() => !ReferenceEquals(generateTerrain.terrainScript, before) && generateTerrain.hasGeneratedLevel && Player.charMove.hasNewLocation);

    /// <summary>Holds the axes so the player walks (push 1) or, in combat, just turns (a tiny push) toward a point.</summary>
    public static void Toward(Vector3 at, float push)
    {
        Vector3 d = at - Player.transform.position;
        float yaw = (Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg - Camera.main.transform.eulerAngles.y) * Mathf.Deg2Rad;
        Do($"axis Horizontal {push * Math.Sin(yaw)}", $"axis Vertical {push * Math.Cos(yaw)}");
    }

    /// <summary>Waits for a turn of the player's that starts with an enemy within reach, faces it and strikes.</summary>
    public static AI Strike(string button, float reach)
    {
        AI target = null;
        Until(() => Turn == Player && Time.timeSinceLevelLoad - Player.startCombatTimer < 0.5f && Player.settings.attackType == 0 &&
            (target = Enemies.FirstOrDefault(e => e.isInCombat && Vector3.Distance(e.transform.position, Player.transform.position) < reach)), 120f);
        Toward(target.transform.position, 0.01f);
        Do("wait 0.5", button, "axis Horizontal 0", "axis Vertical 0");
        return target;
    }
}
