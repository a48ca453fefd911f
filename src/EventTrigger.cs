using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EventTrigger : MonoBehaviour
{
	public bool triggerOnce;
	public bool triggerOnSpacebar;
	public GameObject triggerEvent;
	GameObject currentEvent;
	public float levelDelayTrigger;

	IEnumerator triggerExecute() {
		while (Application.isLoadingLevel) { yield return 0; }
		while (!generateTerrain.hasGeneratedLevel) { yield return 0; }
		// Only one event instance exists at a time; Unity reports a destroyed one as null, so a
		// new one can spawn.
		if (currentEvent == null) {
			currentEvent = (GameObject) Instantiate(triggerEvent);
			if (triggerOnce) {
				Destroy(gameObject);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		// Make sure level has generated first
		if (Application.isLoadingLevel) { return; }
		if (!generateTerrain.hasGeneratedLevel) { return; }
		if (other.gameObject.tag != "Player") { return; }
		// Spacebar triggers fire only from OnTriggerStay.
		if (triggerOnSpacebar) { return; }
		// Check if we are past the level starting timer
		if (Mathf.Abs(generateTerrain.timeWhenGenerated - Time.timeSinceLevelLoad) < levelDelayTrigger) { return; }
		StartCoroutine(triggerExecute());
	}

	/// <summary>
	/// Runs without the level checks or the triggerOnSpacebar test, so any trigger fires on Space.
	/// </summary>
	void OnTriggerStay(Collider other) {
		// Trigger the event when the player presses space inside the trigger
		if (Input.GetKeyDown(KeyCode.Space)) {
			if (other.gameObject.tag == "Player") {
				StartCoroutine(triggerExecute());
			}
		}
	}
}
