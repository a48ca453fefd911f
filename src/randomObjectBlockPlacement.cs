using UnityEngine;
using System.Collections.Generic;

public class randomObjectBlockPlacement : MonoBehaviour {
	public GameObject[] randomObjectPlacement;
	
	//list of object to be used in the static combined mesh
	static public List<GameObject> randomObjects = new List<GameObject>(); 
	static public GameObject container;
	
	void Awake () {
		//get a random object prefab
		GameObject randObj;
		// The int overload excludes its max, so any slot can be picked. A null slot places
		// nothing.
		randObj = randomObjectPlacement[Random.Range(0,randomObjectPlacement.Length)];
		
		//if there is any
		if (randObj) {
			GameObject newObj;
			//create a new object and place it at the current random object placer object
			newObj = (GameObject) Instantiate(randObj, new Vector3(transform.position.x, transform.position.y+0.5f, transform.position.z), Quaternion.Euler(new Vector3(0,Mathf.Floor(Random.Range(0f, 4f))*90,0)));
			//add the object to the static combined mesh
			randomObjects.Add(newObj);
	
			//if there isn't any container, create one
			if (!container) {
				container = new GameObject("Foliage");
			}

			//clean up the clutter
			newObj.transform.parent = container.transform;
		}
	}
}
