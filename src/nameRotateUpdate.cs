using UnityEngine;
using System;

/// <summary>
/// Random name label over the parent AI that shows health in combat and fades with camera distance.
/// </summary>
public class nameRotateUpdate : MonoBehaviour
{
	Camera cam;
	public TextAsset firstNames;
	public TextAsset lastNames;
	Transform nameTransform;
	TextMesh thisText;
	string myName;

	float lastShownHealth;
	float fadeDist = 15f;
	AI connectedAI;
	bool hasBeenInCombatPrev;

	// Use this for initialization
	void Start ()
	{
		// Must sit on a child of an object carrying AI.
		connectedAI = transform.parent.GetComponent<AI>();
		thisText = gameObject.GetComponent<TextMesh>();
		// Get the text color and set normal text
		thisText.renderer.material.color = new Color(thisText.renderer.material.color.r, thisText.renderer.material.color.g, thisText.renderer.material.color.b, 0);
		myName = getTextFileName(firstNames) + " " + getTextFileName(lastNames);
		thisText.text = myName;
		nameTransform = transform;
	}

	string getTextFileName(TextAsset txt) {
		string[] lines = txt.text.Split("\n"[0]);
		// The upper bound is Length-1, floored, so the last line, such as the empty one after a
		// final newline, is only chosen on an exact maximum roll.
		return lines[Mathf.FloorToInt(UnityEngine.Random.Range(0f, lines.Length-1))];
	}

	void checkCombatName() {
		// Have we entered combat from a peace position or vice versa
		if (connectedAI.isInCombat != hasBeenInCombatPrev) {
			hasBeenInCombatPrev = connectedAI.isInCombat;
			if (connectedAI.isInCombat) {
				// Update the Health
				lastShownHealth = connectedAI.settings.Health;
				// Health is rounded up, so 7.2 shows as 8; "#." renders 0 as an empty string.
				thisText.text = myName + "\nHealth: " + Mathf.CeilToInt(lastShownHealth).ToString("#.") + "/" + Mathf.CeilToInt(connectedAI.settings.curMaxHealth).ToString("#.");
			} else {
				thisText.text = myName;
			}
		}
		// Check if we are in combat and we have received damage
		if (connectedAI.isInCombat && lastShownHealth != connectedAI.settings.Health) {
			// Update the Health
			lastShownHealth = connectedAI.settings.Health;
			thisText.text = myName + "\nHealth: " + Mathf.CeilToInt(lastShownHealth).ToString("#.") + "/" + Mathf.CeilToInt(connectedAI.settings.curMaxHealth).ToString("#.");
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Make sure we have  camera
		if (!cam) {
			cam = Camera.main;
			return;
		}
		// Do the look at camera function
		transform.LookAt(cam.transform);
		transform.rotation = Quaternion.Euler(new Vector3(0, transform.eulerAngles.y - 180, 0));

		checkCombatName();

		// Check the distance to the camera, and fade the text out when it is far away
		if (Vector3.Distance(cam.transform.position, nameTransform.position) > fadeDist) {
			// Alpha eases toward 0 beyond 15 units and toward 1 within them, at a rate of 2.5 per
			// second.
			thisText.renderer.material.color = new Color(thisText.renderer.material.color.r, thisText.renderer.material.color.g, thisText.renderer.material.color.b, Mathf.Lerp(thisText.renderer.material.color.a, 0f, Time.deltaTime*2.5f));
		} else {
			thisText.renderer.material.color = new Color(thisText.renderer.material.color.r, thisText.renderer.material.color.g, thisText.renderer.material.color.b, Mathf.Lerp(thisText.renderer.material.color.a, 1f, Time.deltaTime*2.5f));
		}
	}

	
}
