using UnityEngine;
using System.Collections.Generic;

public class inventory : MonoBehaviour {	  
	//current gameobject holding the inventory
	GameObject myInventoryObject;
	
	//inventory gui dialog
	GameObject inventoryDialog;
	public GameObject[] startInventory;
	
	//set empty inventory
	[HideInInspector]
	public List<Item> myInventory = new List<Item>(); 
	UILabel inventoryString;
	
	//find the gameobject that holds the script and store it into myInventoryObject
	void Start () {
		myInventoryObject = this.gameObject;
		
		for (int i = 0; i < startInventory.Length; i++) {
			// Starting items go through AddItem, so the stacking rules apply.
			AddItem(startInventory[i]);
		}
	}
	
	/// <summary>
	/// Returns a new list that holds the same Item references.
	/// </summary>
	public List<Item> combatInventory () {
		List<Item> combatItemList = new List<Item>();
		
		foreach (Item itm in myInventory) {
			if (itm.combatItem) {
				combatItemList.Add(itm);
			}
		}
		
		return combatItemList;
	}
	
	//add item to inventory referenced by item prefab
	public void AddItem(GameObject item) {
		//instantiate prefab
		GameObject myItem = (GameObject) Instantiate(item);
		Item itemScript = myItem.GetComponent<Item>();
		
		//clean up clutter
		myItem.transform.parent = myInventoryObject.transform;
		myItem.transform.localPosition = Vector3.zero;
		
		//unique items are always held as separate objects
		if (itemScript.uniqueItem) {
			myInventory.Add(itemScript);
			return;
		}
		
		//else check if the item ID is already in the inventory. if so, increase amount
		//and destroy the new instantiation
		foreach (Item itm in myInventory) {
			if (itm.itemID == itemScript.itemID) {
				itm.amount = itm.amount + 1;
				Destroy(myItem);
				return;
			}
		}
		
		//if nothing found, add the item to the inventory
		myInventory.Add(itemScript);
	}
		
	//use the item, boolean declares whether it has been used up or not
	//make an item act upon an ai controller
	public bool UseItem(Item itm, AI ai) {
		//if the item is equipment, you have to unequip the old item and then equip the new item
		if (itm.isEquipment) {			
			foreach (Item itms in myInventory) {
				if (itms.isEquipment) {
					itms.equipped = false;
				}
			}
			
			itm.equipped = true;
		}
		
		//if your item has an special effect in it (e.g. an explosion), spawn it here
		if (itm.ItemEffect) {
			Instantiate(itm.ItemEffect, new Vector3(ai.transform.position.x, ai.transform.position.y+1f, ai.transform.position.z), Quaternion.identity);
		}
		
		//if your item is equipment, increase the character's bonus on their character settings
		//notice that bonuses aren't added onto each other
		//the highest bonused item will give the character the highest bonus, etc...
		if (itm.isEquipment) {
			ai.settings.AttackBonus = itm.equipStrength;
			ai.settings.MagicBonus = itm.equipMagic;
			ai.settings.DefenseBonus = itm.equipDefense;
		}
		else {
			//if it wasn't equipment, it was a healthadd. increase health by specified
			ai.settings.Health = Mathf.Clamp(ai.settings.Health + itm.healthAdd, 0, ai.settings.curMaxHealth);
			
			if (itm.amount > 1) {
				itm.amount -= 1;
			}
			else {
				// Removes the used entry itself; unique items may share its itemID.
				for (int i = 0; i < myInventory.Count; i++) {
					if (myInventory[i] == itm) {
						myInventory.RemoveAt(i);
						Destroy(itm.gameObject);
						return true;					
					}
				}
			}
		}
		
		// True only when the last unit of a consumable was removed. Equipment and partial use
		// return false.
		return false;
	}
}
