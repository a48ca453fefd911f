using UnityEngine;

public class Item : MonoBehaviour {
	public bool combatItem;
	
	//attach this to a prefab, a red/green/purple gem  is in the GUI folder
	//Place prefab in the inventory list in the GUI attached to the player
	public string itemName = "Item";
	public int itemID;
	public bool uniqueItem;
	
	//if the item has special effects use this bool
	//and select what kind of effect you want in the enemies or player (bool)
	public bool affectEnemy = true;
	public bool isSpell;
	
	//if the item is equipment, each item allows a certain amount of increase or equipment
	public bool isEquipment;
	public float equipStrength;
	public float equipMagic;
	public float equipDefense;
	
	//what is the health add (0 if equipment)
	public float healthAdd;
	
	//if you create an equipment, set whether you have it equipped or not
	public bool equipped;
	
	//set build in item amounts
	public Vector2 randomizeFactor = new Vector2(0.75f, 1.25f);
	
	//uselss for equipment. amount of item you can hold is amount
	public int amount = 1;
	
	//if you want to have an effect on the item, put it in here (e.g. an explosion)
	public GameObject ItemEffect;
	
	/// <summary>
	/// Each instance rolls its stats once. With factors 0.75 to 1.25, a strength of 10 becomes 7.5
	/// to 12.5.
	/// </summary>
	void Start () {
		//set a random strength for equipment
		equipStrength = equipStrength * Random.Range(randomizeFactor.x, randomizeFactor.y);
		equipMagic = equipMagic * Random.Range(randomizeFactor.x, randomizeFactor.y);
		equipDefense = equipDefense * Random.Range(randomizeFactor.x, randomizeFactor.y);
	}
}
