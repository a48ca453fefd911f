using UnityEngine;

public class MainMenuSelection : MonoBehaviour {
	//could have easily used an array of structures, but we also need to spawn the characters..
	public GameObject[] characterList;
	public string[] characterNames;
	public GameObject characterLabel;
	UILabel label;
		
	public int currentSelection = 0;
	bool hasSelected = false;
	
	//the level to load once a character is chosen
	public GameObject levelLoad;
	
	public GameObject buttonLeft;
	public GameObject buttonRight;
	
	float prevXaxisTime;
	float prevXaxisDelay = 0.25f;
		
	void setButtonLeft (GameObject go) {
		// Each step turns 90 degrees and moves one index, keeping the rotation aligned with the
		// selection.
		updateSelection(90, 1);
	}
	
	void setButtonRight (GameObject go) {
		updateSelection(-90, -1);
	}
	
	void Start () {
		label = characterLabel.GetComponent<UILabel>();
		
		UIEventListener.Get(buttonRight).onClick += setButtonRight;
		UIEventListener.Get(buttonLeft).onClick += setButtonLeft;
		
		// Clears input still held from the previous scene, and its level flag: no level is
		// generated while the menu shows.
		Input.ResetInputAxes();
		generateTerrain.hasGeneratedLevel = false;
	}
	
	void Update () {
		if (hasSelected) {
			return;
		}
		
		//switch between characters using a rotation
		//this would have been much easier if we weren't spawning the characters...
		
		if (Input.GetKeyDown(KeyCode.A) && Time.timeSinceLevelLoad > prevXaxisTime) {
			// Accepts at most one step per 0.25 seconds.
			prevXaxisTime = Time.timeSinceLevelLoad + prevXaxisDelay;
			updateSelection(90, 1);
		}
		
		if (Input.GetKeyDown(KeyCode.D) && Time.timeSinceLevelLoad > prevXaxisTime) {
			prevXaxisTime = Time.timeSinceLevelLoad + prevXaxisDelay;
			updateSelection(-90, -1);
		}
		
		//if you select a character, spawn them and then load the level
		//delete all of the saved player data and then load in the level
		if (Input.GetKeyDown(KeyCode.Space)) {
			Instantiate(characterList[currentSelection], new Vector3(8,-50,8), Quaternion.identity);
			hasSelected = true;
			// Wiping PlayerPrefs also clears every level's "_generated" flag, so a new game
			// regenerates all terrain.
			PlayerPrefs.DeleteAll();
			Instantiate(levelLoad);
		}
	}
	
	void updateSelection (float addRot, int addSelect) {
		transform.rotation *= Quaternion.Euler(new Vector3(0,addRot,0));
		
		// Wraps modulo 4, so -1 becomes 3. It expects four characters and four names.
		currentSelection = (int)Mathf.Repeat(currentSelection + addSelect, 4);
		label.text = characterNames[currentSelection];
	}
}
