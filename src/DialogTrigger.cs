/*
 * Shows a series of dialog lines once the level has loaded and generated, holding AI movement
 * while they show; each Space press moves on one line, and after the last one the dialog panel
 * hides, movement resumes and the object destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DialogTrigger : MonoBehaviour
{
	public string[] dialogStrings;
	int dialogLine;
	// Use this for initialization
	void Start ()
	{
		StartCoroutine(runDialog());
	}
	
	IEnumerator runDialog() {
		while (Application.isLoadingLevel) { yield return 0; }
		while (!generateTerrain.hasGeneratedLevel) { yield return 0; }
		AI.overrideMovement = true;
		UISettings.SetActiveRecursively(UISettings.UIScript.dialogUI, true);
		StartCoroutine(waitForNextDialog());
	}

	IEnumerator waitForNextDialog() {
		UISettings.UIScript.dialogLabel.text = dialogStrings[dialogLine];
		while (!Input.GetKeyDown(KeyCode.Space)) { yield return 0; }
		// The next line's coroutine starts in this same frame, so waiting until Space's key-down
		// frame has passed keeps one press from skipping a line.
		while (Input.GetKeyDown(KeyCode.Space)) { yield return 0; }
		if (dialogLine == dialogStrings.Length-1) {
			AI.overrideMovement = false;
			UISettings.SetActiveRecursively(UISettings.UIScript.dialogUI, false);
			Destroy(gameObject);
			yield break;
		}
		dialogLine++;
		StartCoroutine(waitForNextDialog());
	}

}
