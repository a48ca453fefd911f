/*
 * Removes this object's light at quality levels 0 and 1, and its particle system at level 0, when
 * flagged.
 */
using UnityEngine;

public class qualitySetup : MonoBehaviour {
	public bool removeLights = true;
	public bool removeParticles = true;
	
	void Start () {
		if (QualitySettings.GetQualityLevel() == 0) {
			if (removeLights) {
				Destroy(gameObject.light);
			}
			
			if (removeParticles) {
				Destroy(gameObject.particleSystem);
			}
		}
		
		if (QualitySettings.GetQualityLevel() == 1) {
			if (removeLights) {
				Destroy(gameObject.light);
			}
		}
	}
}
