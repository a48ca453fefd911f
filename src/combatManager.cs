/*
 * Runs turn-based combat for the level. It spawns one enemy per spawnList prefab at a random spot
 * and keeps a static list of combat participants, with the player added once the level and player
 * exist. Each frame it handles player death, removes at most one dead participant (giving
 * experience, loot and a ragdoll), and switches the combat and spell panels on or off depending on
 * whether anyone besides the player is listed. While in combat, turns pass round-robin through the
 * list, each lasting the current AI's combatTimer seconds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class combatManager : MonoBehaviour
{
	/// <summary>
	/// Every spawned enemy object, shared statically.
	/// </summary>
	public static List<GameObject> enemies = new List<GameObject>();
	/// <summary>
	/// Participants in combat; getPlayer adds the player, so checkForCombat treats more than one
	/// entry as being in combat.
	/// </summary>
	public static List<AI> combatEnemies = new List<AI>();
	private AI currentAI;
	private AI playerAI;
	/// <summary>
	/// Index into combatEnemies of the AI whose turn is running.
	/// </summary>
	private int currentAICounter;
	/// <summary>
	/// Lets the static InstigateCombat reach the scene's instance.
	/// </summary>
	public static combatManager thisManager;
	private inventory playerInventory;
	private Camera cam;

	/// <summary>
	/// Removes only the first matching entry and does nothing if the script is not listed.
	/// </summary>
	public static void RemoveFromAIList(AI checkScript) {
		for (int i = 0; i < combatEnemies.Count; i++) {
			if (combatEnemies[i] == checkScript) {
				combatEnemies.RemoveAt(i);
				return;
			}
		}
	}

	/// <summary>
	/// Until this finishes, playerAI stays null and Update only polls the game-over Y/N keys.
	/// </summary>
	IEnumerator getPlayer() {
		while (!generateTerrain.hasGeneratedLevel) { yield return 0; }
		while (!AI.player) { yield return 0; }
		playerInventory = AI.player.GetComponentInChildren<inventory>();
		playerAI = AI.player.GetComponent<AI>();
		combatEnemies.Add(playerAI);
	}

	public List<GameObject> spawnList = new List<GameObject>();
	
	// Use this for initialization
	void Start ()
	{
		thisManager = gameObject.GetComponent<combatManager>();
		StartCoroutine(getPlayer());
		spawnEnemiesRandom();
		cam = Camera.main;
	}

	void spawnEnemiesRandom() {
		// Setup a parent to keep the hierarchy clean
		GameObject enemyParent = new GameObject("enemies");
		// Spawn enemies from the list with random X and Z positions and add them to the enemies list
		foreach (GameObject item in spawnList) {
			// Random.Range returns a float in 0 to width-1, rounded to a whole block, so with
			// width 64 x is 0 to 63; height starts one unit above the tallest terrain.
			GameObject spawnItem = (GameObject) Instantiate(item, new Vector3(Mathf.RoundToInt(UnityEngine.Random.Range(0, generateTerrain.terrainScript.levelWidth-1)), generateTerrain.terrainScript.maxLevelHeight+1f, Mathf.RoundToInt(UnityEngine.Random.Range(0, generateTerrain.terrainScript.levelDepth-1))), Quaternion.identity);
			enemies.Add(spawnItem);
			spawnItem.transform.parent = enemyParent.transform;
		}
	}

	/// <summary>
	/// Runs every frame while the player's health is 0 or less, until checkDeadAI removes the
	/// player.
	/// </summary>
	void setGameOverState() {
		UISettings.SetActiveRecursively(UISettings.UIScript.combatUI, false);
		UISettings.SetActiveRecursively(UISettings.UIScript.dialogUI, false);
		UISettings.SetActiveRecursively(UISettings.UIScript.inventoryUI, false);
		UISettings.SetActiveRecursively(UISettings.UIScript.statsUI, false);
		UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, false);
		UISettings.SetActiveRecursively(UISettings.UIScript.gameOverUI, true);
	}

	void checkGameOverState() {
		if (Input.GetKeyDown(KeyCode.Y)) {
			UISettings.UIScript.setButtonGOYes(null);
		}
		if (Input.GetKeyDown(KeyCode.N)) {
			UISettings.UIScript.setButtonGONo(null);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if (!playerAI) {
			checkGameOverState();
			return;
		}
		if (playerAI.settings.Health <= 0) {
			Debug.Log("Player Died");
			setGameOverState();
		}
		// May set playerAI to null when the player is the dead entry, so the next check is needed.
		checkDeadAI();
		// Check the player is still alive
		if (playerAI == null) { return; }
		// The panels switch only on the frame combat starts or ends, and inventory is closed both
		// ways.
		if (checkForCombat()) {
			if (!UISettings.UIScript.combatUI.activeSelf) {
				// Make sure we cache the player before calling these functions
				playerAI.inventoryOpen = false;
				UISettings.SetActiveRecursively(UISettings.UIScript.inventoryUI, false);
				UISettings.SetActiveRecursively(UISettings.UIScript.combatUI, true);
				UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, true);
			}
			checkAITurn();
		} else {
			if (UISettings.UIScript.combatUI.activeSelf) {
				playerAI.inventoryOpen = false;
				UISettings.SetActiveRecursively(UISettings.UIScript.inventoryUI, false);
				UISettings.SetActiveRecursively(UISettings.UIScript.combatUI, false);
				UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, false);
			}
			ResetCombat();
		}
	}

	/// <summary>
	/// Does nothing while a turn is running; counter 0 is the player's slot when getPlayer added it
	/// first.
	/// </summary>
	public void setPlayerCombat() {
		// Check that no-one else is in combat first
		if (!currentAI) {
            currentAICounter = 0;
			currentAI = playerAI;
			// Set the timer running
			currentAI.startCombatTimer = Time.timeSinceLevelLoad;
			// Set the turn
			currentAI.combatTurn = true;
		}
	}

	/// <summary>
	/// Flags every listed AI, player included.
	/// </summary>
	public static void InstigateCombat() {
		// Inform all the enemies that they are in combat
		foreach (AI item in combatEnemies) {
			item.isInCombat = true;
		}
		thisManager.setPlayerCombat();
	}

	/// <summary>
	/// Only the player's flag and the current turn are cleared here.
	/// </summary>
	void ResetCombat() {
		// See if anyone needs to stop being in combat
		if (playerAI.isInCombat) {
			playerAI.isInCombat = false;
			currentAI = null;
		}
	}

	bool checkForCombat() {
		// If more than human player in combat list, we are in combat
		if (combatEnemies.Count > 1) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns after one removal, so one death is handled per frame and the list is never changed
	/// while foreach is still walking it.
	/// </summary>
	void checkDeadAI() {
		foreach (AI item in combatEnemies) {
			// Enemy Died
			if (item.settings.Health <= 0) {
				if (AI.playerAI) {
					AI.playerAI.settings.AddExperience(item);
				}
				// Check if we have to drop some loot
				if (item.randomLootDrop.Length > 0) {
					// The integer Range excludes its upper bound, so any slot can be chosen.
					GameObject lootGameObject = item.randomLootDrop[UnityEngine.Random.Range(0, item.randomLootDrop.Length)];
					if (lootGameObject != null) {
						StartCoroutine(UISettings.UIScript.showPanel(UISettings.UIScript.lootUI, 4f));
						playerInventory.AddItem(lootGameObject);
					}
				}
				if (item.deathRagdoll) {
					GameObject deathRagdoll = (GameObject) Instantiate(item.deathRagdoll, item.transform.position, item.transform.rotation);
					ragdollWeapons ragdollItem = deathRagdoll.GetComponent<ragdollWeapons>();
					if (ragdollItem) {
						if (!item.shield) {
							Destroy(ragdollItem.shield);
						}
						if (!item.weapon) {
							Destroy(ragdollItem.weapon);
						}
					}
					// The ragdoll is pushed with an impulse of 6 against the difference between
					// its facing and the player's, with the vertical part flipped.
					Vector3 dir = (deathRagdoll.transform.forward - playerAI.gameObject.transform.forward).normalized;
					dir.y = -dir.y;
					foreach (Rigidbody body in deathRagdoll.GetComponentsInChildren<Rigidbody>()) {
						body.AddForce(-dir * 6f, ForceMode.Impulse);
					}
				}
				if (item.isPlayer) {
					playerAI = null;
				}
				RemoveFromAIList(item);
				Destroy(item.gameObject);
				return;
			}
		}
	}

	void checkAITurn() {
		// Check we have an AI loaded
		if (!currentAI) { return; }
		// Shows the seconds left, e.g. combatTimer 5 started 2 s ago shows "3".
		UISettings.UIScript.timerLabel.text = (currentAI.combatTimer - Mathf.Abs(currentAI.startCombatTimer - Time.timeSinceLevelLoad)).ToString("#.#");
		if (Mathf.Abs(currentAI.startCombatTimer - Time.timeSinceLevelLoad) > currentAI.combatTimer) {
			currentAI.combatTurn = false;
			currentAICounter++;
			// Wraps into the list: with 3 entries, counter 2 becomes 3 and Repeat(3, 3) gives 0.
			currentAICounter = (int) Mathf.Repeat(currentAICounter++, combatEnemies.Count);
			// Set the new AI and its properties
			currentAI = combatEnemies[currentAICounter];
			currentAI.startCombatTimer = Time.timeSinceLevelLoad;
			currentAI.combatTurn = true;
			// Only the player gets the spell panel on its turn.
			if (currentAI == playerAI) {
				UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, true);
			} else {
				UISettings.SetActiveRecursively(UISettings.UIScript.spellUI, false);
			}
			UISettings.SetActiveRecursively(UISettings.UIScript.inventoryUI, false);
			// Sort out the camera position
			if (currentAI.cameraLookAt != null) {
				cam.GetComponent<MouseOrbit>().target = currentAI.cameraLookAt;
			} else {
				cam.GetComponent<MouseOrbit>().target = currentAI.gameObject.transform;
			}
		}
	}
}
