using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Moves the character onto free ground once the terrain exists, then snaps its height to the
/// terrain each frame.
/// </summary>
public class characterMovement : MonoBehaviour
{
	private AnimationCurve DepthCurve;
	public float characterHeight = 1.0f;
	private Transform movementTransform;
	public bool doOnce;
	[HideInInspector]
	public bool hasNewLocation;
		
	// Use this for initialization
	void Start ()
	{
		movementTransform = transform;
		StartCoroutine(waitForlevel());
	}

	IEnumerator waitForlevel() {
		// Polls every frame until the terrain is built, because the raycasts need its colliders.
		while (!generateTerrain.hasGeneratedLevel) { yield return 0; }
		moveFromCollision();
	}

	bool doBlockRaycast(Vector2 pos) {
		// Ignores layers 8 and 11; a cell counts as free only when the first hit is on layer 9.
		LayerMask layerMask = ~((1<<8)|(1<<11));
		RaycastHit hit;
		// Test if we have land inside this block
		if (Physics.Linecast(new Vector3(movementTransform.position.x+pos.x, 10f, movementTransform.position.z+pos.y), new Vector3(movementTransform.position.x+pos.x, -10f, movementTransform.position.z+pos.y), out hit, layerMask)) {
			if (hit.collider.gameObject.layer == 9) {
				// We have found free space to put the character
				transform.position = new Vector3(movementTransform.position.x+pos.x, generateTerrain.terrainScript.maxLevelHeight+1f, movementTransform.position.z+pos.y);
				hasNewLocation = true;
				return true;
			}
		}
		return false;
	}

	public void moveFromCollision() {
		float maxX = 1;
		if (doBlockRaycast(new Vector2(0,0))) { return; }
		// Check rings of growing size around the character until a free block is found
		while (!hasNewLocation) {
			for (int z = 0; z <= maxX*2; z++) {
				Vector2 pos = new Vector2(-maxX, z-maxX);
				if (doBlockRaycast(pos)) { return; }
			}
			for (int x = 0; x <= maxX*2-1; x++) {
				Vector2 pos = new Vector2(x-maxX, maxX);
				if (doBlockRaycast(pos)) { return; }
			}
			for (int z = 0; z <= maxX*2; z++) {
				Vector2 pos = new Vector2(maxX, z-maxX);
				if (doBlockRaycast(pos)) { return; }
			}
			for (int x = 0; x <= maxX*2-1; x++) {
				Vector2 pos = new Vector2(x-maxX, -maxX);
				if (doBlockRaycast(pos)) { return; }
			}
			maxX++;
		}
	}

	void newCurveWidth(float width, float depth, float pos) {
		// Generate an animation curve of what the depth should be for each position on the map
		// Then move this character towards the depth
		DepthCurve = new AnimationCurve();
		for (int i = 0; i < width; i++) {
			// This is to set the Evaluation point of the animation curve to move across the map, so we can get an accurate number for what depth to set the boid to
			float index = ((generateTerrain.terrainScript.depthCurves.animCurvesDepth[i].length-1) / depth) * (pos);
			float val = generateTerrain.terrainScript.depthCurves.animCurvesDepth[i].Evaluate(index);
			DepthCurve.AddKey(new Keyframe(i, val));
		}
	}
	
	void Update () {
		if (!hasNewLocation) { return; }
		newCurveWidth(generateTerrain.terrainScript.levelWidth, generateTerrain.terrainScript.levelDepth, movementTransform.position.z);
		// Clamps X and Z to the level bounds; Y is the terrain depth at X plus characterHeight.
		movementTransform.position = new Vector3(Mathf.Clamp(movementTransform.position.x, 0, generateTerrain.terrainScript.levelWidth - 1), DepthCurve.Evaluate(movementTransform.position.x) + characterHeight, Mathf.Clamp(movementTransform.position.z, 0, generateTerrain.terrainScript.levelDepth - 1));
		// With doOnce set, the height snaps once and this component then switches itself off.
		if (doOnce) {
			gameObject.GetComponent<characterMovement>().enabled = false;
		}
	}
}
