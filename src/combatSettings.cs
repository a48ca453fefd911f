using UnityEngine;
using System;

/// <summary>
/// Holds the combat stats; Start picks a random level and raises the base stats through the
/// per-level gain curves.
/// </summary>
public class combatSettings : MonoBehaviour
{
	[HideInInspector]
	public int attackType;
	public float characterSpeed = 2.5f;
	// In Unity Meters
	public float meleeRange = 1f;
	public float spellRange = 3f;
	// In Seconds
	public float meleeDelay = 1f;
	public float spellDelay = 3f;
	public float itemDelay = 2f;

	public float Attack = 2;				// Total worth of attack
	public float Defense = 1;				// Total worth of defense
	public float Magic = 1.5f;			// Total worth of magic
	public float Health = 10f;			// Total worth of health

	public GameObject[] combatFX;
	public string[] namesFX;
	public float selectedSpell;
	
	// Leveling up system
	[HideInInspector]
	public float curMaxAttack;
	[HideInInspector]
	public float curMaxDefense;
	[HideInInspector]
	public float curMaxMagic;
	[HideInInspector]
	public float curMaxHealth;
	[HideInInspector]
	public float AttackBonus;
	[HideInInspector]
	public float DefenseBonus;
	[HideInInspector]
	public float MagicBonus;
	public AnimationCurve AttackMultiplier;
	public AnimationCurve DefenseMultiplier;
	public AnimationCurve MagicMultiplier;
	public AnimationCurve HealthMultiplier;
	public AnimationCurve experienceCurve;
	[HideInInspector]
	public int Level = 1;
	public Vector2 randomLevelRange = new Vector2(1, 5);
	[HideInInspector]
	public float experience = 1;
	public float experienceGain = 3;

	public int maxLevel = 50;
	public int maxAttack = 10;
	public int maxDefense = 15;
	public int maxMagic = 15;
	public int maxHealth = 25;
	public int maxExperience = 500;

	public Vector2 randomizeFactor = new Vector2(0.75f, 1.25f);

	AI ai;
	float startCombatTimer;
	
	// Use this for initialization
	void Start ()
	{
		ai = gameObject.GetComponent<AI>();
		// startCombatTimer keeps the base turn length so level bonuses are added to it and never
		// compound.
		startCombatTimer = ai.combatTimer;
		// Evaluate the randomised level of the character
		Level = Mathf.FloorToInt(UnityEngine.Random.Range(randomLevelRange.x, randomLevelRange.y));
		ai.combatTimer = startCombatTimer + Mathf.FloorToInt(Level/10f);
		// Set the multipliers of enemies and player level ups - these are special as they begin as a straight line.
		AttackMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(maxLevel, maxAttack*UnityEngine.Random.Range(randomizeFactor.x, randomizeFactor.y)));
		DefenseMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(maxLevel, maxDefense*UnityEngine.Random.Range(randomizeFactor.x, randomizeFactor.y)));
		MagicMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(maxLevel, maxMagic*UnityEngine.Random.Range(randomizeFactor.x, randomizeFactor.y)));
		HealthMultiplier = new AnimationCurve(new Keyframe(0, 1), new Keyframe(maxLevel, maxHealth*UnityEngine.Random.Range(randomizeFactor.x, randomizeFactor.y)));
		// Maps experience from 0..maxExperience onto levels 1..maxLevel.
		experienceCurve = new AnimationCurve(new Keyframe(0f, 1f, .25f, .25f), new Keyframe(maxExperience, maxLevel));
		curMaxAttack = Attack;
		curMaxDefense = Defense;
		curMaxMagic = Magic;
		curMaxHealth = Health;
		// Evaluate the curMax values up to the given level
		for (float i = 2; i <= Level; i++) {
			curMaxAttack = curMaxAttack + AttackMultiplier.Evaluate(i);
			curMaxDefense = curMaxDefense + DefenseMultiplier.Evaluate(i);
			curMaxMagic = curMaxMagic + MagicMultiplier.Evaluate(i);
			curMaxHealth = curMaxHealth + HealthMultiplier.Evaluate(i);
		}
		Attack = curMaxAttack;
		Defense = curMaxDefense;
		Magic = curMaxMagic;
		Health = curMaxHealth;
	}

	public void AddExperience(AI ai) {
		// Only the defeated AI's experienceGain counts, and the player's own death grants nothing.
		if (ai != AI.playerAI) {
			experience += ai.settings.experienceGain;
			LevelUp();
		}
	}

	void LevelUp() {
		// The level is clamped to 1..maxLevel.
		int levelSet = Mathf.Clamp(Mathf.FloorToInt(experienceCurve.Evaluate(experience)), 1, maxLevel);
		// Detect if we have levelled up
		if (levelSet > Level) {
			// Fade in the levelling up text and display for 4 seconds
			StartCoroutine(UISettings.UIScript.showPanel(UISettings.UIScript.levelUI, 4));
			Level = levelSet;
			// Adds one second of turn time per 10 levels, so level 25 adds 2.
			ai.combatTimer = startCombatTimer + Mathf.FloorToInt(Level/10f);
			// Only the new level's gain is added, so a jump from 3 to 5 adds Evaluate(5) once.
			curMaxAttack = curMaxAttack + AttackMultiplier.Evaluate(Level);
			curMaxDefense = curMaxDefense + DefenseMultiplier.Evaluate(Level);
			curMaxMagic = curMaxMagic + MagicMultiplier.Evaluate(Level);
			curMaxHealth = curMaxHealth + HealthMultiplier.Evaluate(Level);
			// Levelling up also refills Health to the new maximum.
			Attack = curMaxAttack;
			Defense = curMaxDefense;
			Magic = curMaxMagic;
			Health = curMaxHealth;
		}
	}
}
