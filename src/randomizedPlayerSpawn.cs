using UnityEngine;

public class randomizedPlayerSpawn : MonoBehaviour {
	public GameObject[] randomChar; 
	
	//random character spawn for the main menu
	//use main menu selection for the intended way to play
	void Start () {
		int randomNum = Random.Range(0,randomChar.Length);
		
		Instantiate(randomChar[randomNum]);
		// The spawner removes itself after one spawn.
		Destroy(this.gameObject);
	}
}
