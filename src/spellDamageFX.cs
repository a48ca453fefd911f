/*
 * Carries one tunable magic damage value, 1 by default.
 */
using UnityEngine;

public class spellDamageFX : MonoBehaviour
{
	public float MagicAttackDamage = 1;
}
