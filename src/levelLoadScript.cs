/*
 * Carries a scene switch across the load. It survives the change, clears the static enemy and prop
 * lists, waits until a player exists, unhooks the camera, loads levelName and places the player.
 * It then waits for generateTerrain to finish before moving the player out of collisions,
 * reattaching the camera and setting linear fog at the lowest quality, then destroys itself.
 */
using UnityEngine;
using System.Collections;

public class levelLoadScript : MonoBehaviour {
	public string levelName;
	
	public static int levelTypeMusic = 1;
	public int mainMusicID = 1;
	public Vector3 playerPos;

	void Start () {
		DontDestroyOnLoad(this.gameObject);
		StartCoroutine(loadNewLevel());
	}
	
	public IEnumerator loadNewLevel () {
		combatManager.enemies.Clear();
		combatManager.combatEnemies.Clear();
		randomObjectBlockPlacement.randomObjects.Clear();
		
		while (!AI.playerAI) {
			yield return 0;
		}
		
		MouseOrbit mo = Camera.main.GetComponent<MouseOrbit>();
		if (mo) {
			mo.target = null;
		}
		
		Application.LoadLevel(levelName);
		// LoadLevel finishes on a later frame, so the player is placed only after loading ends.
		while (Application.isLoadingLevel) {
			yield return 0;
		}
	
		AI.player.transform.position = playerPos;
		levelTypeMusic = mainMusicID;
		
		AI.playerAI.cameraTransform = Camera.main.transform;
		
		while (!generateTerrain.hasGeneratedLevel) {
			yield return 0;
		}
		
		AI.playerAI.charMove.hasNewLocation = false;
		AI.playerAI.charMove.moveFromCollision();
				
		if (AI.playerAI.cameraLookAt != null) {
			Camera.main.GetComponent<MouseOrbit>().target = AI.playerAI.cameraLookAt;
		} else {
			Camera.main.GetComponent<MouseOrbit>().target = AI.player.transform;
		}
		
		if (dayNightCycle.updateFog && QualitySettings.GetQualityLevel() == 0) {
			RenderSettings.fogMode = FogMode.Linear;
			RenderSettings.fogStartDistance = 5;
			RenderSettings.fogEndDistance = dayNightCycle.currentFog;
			RenderSettings.fog = true;
		}
		
		Destroy(this.gameObject);
	}
}
