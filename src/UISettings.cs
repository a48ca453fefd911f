using UnityEngine;
using System.Collections;

public class UISettings : MonoBehaviour {
	public static UISettings UIScript;
	
	public GameObject combatUI;
	public GameObject dialogUI;
	public GameObject inventoryUI;
	public GameObject statsUI;
	public GameObject spellUI;
	public GameObject gameOverUI;
	public GameObject lootUI;
	//could have created a structure holding all of these values.. oh well :(
	public GameObject levelUI;
		
	////screen display
	public UILabel timerLabel;
	public UILabel dialogLabel;
	public UILabel inventoryLabel;
	public UILabel inventoryLabelStats;
	public UILabel statsLabel;
	public UILabel spellLabel;
	
	//is the game over
	public GameObject gameOverYes;
	public GameObject gameOverNo;
	
	
	//make a subroutine out of this by yield return StartCoroutine(showPanel(gameOverUI, 2.0f));
	public IEnumerator showPanel (GameObject ui, float t) {
		// If the panel is already showing, this call does nothing and the earlier call's timer
		// hides it.
		if (ui.activeSelf) {
			yield break;
		}
		
		SetActiveRecursively(ui, true);		
		yield return new WaitForSeconds(t);
		
		SetActiveRecursively(ui, false);
	}
			
	//what if you wanted to make a brand new game??
	public void setButtonGOYes (GameObject go) {
		Application.LoadLevel("MainMenu");
	}
	
	//cya!
	public void setButtonGONo (GameObject go) {
		Application.Quit();
	}
	
	void Start () {
		UIScript = this.gameObject.GetComponent<UISettings>();
		
		//setup button callbacks
		UIEventListener.Get(gameOverYes).onClick += setButtonGOYes;
		UIEventListener.Get(gameOverNo).onClick += setButtonGONo;
	}
	
	/// <summary>
	/// The true argument includes inactive descendants, so everything under obj is switched, and
	/// then obj itself.
	/// </summary>
	public static void SetActiveRecursively(GameObject obj, bool active) {
		foreach(Transform item in obj.GetComponentsInChildren<Transform>(true)) {
            item.gameObject.SetActive(active);
        }
        obj.SetActive(active);
	}
}
