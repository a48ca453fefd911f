/*
 * Holds a ragdoll's shield and weapon so either can be removed.
 */
using UnityEngine;

public class ragdollWeapons : MonoBehaviour
{
	public GameObject shield;
	public GameObject weapon;	
}
