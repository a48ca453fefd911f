/*
 * Drives a single persistent sun through dawn, day, dusk and night. World time advances each
 * frame, the sun slerps along an arc, and the active phase eases the light's intensity and color,
 * the skybox tint and the fog toward that phase's array entry until a transition moves it to the
 * next phase. The results are also published in static fields, and the indoor override blacks out
 * the sun.
 */
using UnityEngine;

public class dayNightCycle : MonoBehaviour
{
	float worldTime;
	public DayPhase dayPhases = DayPhase.Dawn;
	public Light sunLight;
	public static bool overrideSunForIndoor;
	bool dayTimeTransition;
	public Material SkyboxUpdate;
	public float[] sunIntensity = { 0.3f, 0.6f, 0.4f, 0.1f };
	public Color[] sunColor = { Color.yellow, Color.blue, Color.red, Color.black };
	public float[] fogDistances = { 60f, 80f, 40f, 20f };
	public static dayNightCycle dayNightScript;
	public static float currentIntensity;
	public static Color currentColor;
	public float daySpeed = 5f;
	public float dayTransition = 1f;
	public float sunSmooth = 5f;
	public static bool updateFog = true;
	public bool doFogUpdate = true;
	public static float currentFog;
	int qualitySetting;

	/// <summary>
	/// updateFog is copied before the duplicate check, so a duplicate's setting still applies
	/// before it is destroyed.
	/// </summary>
	void Awake() {
		updateFog = doFogUpdate;
		if (dayNightScript) {
			Destroy(gameObject);
			return;
		}
		dayNightScript = gameObject.GetComponent<dayNightCycle>();
	}

	// Use this for initialization
	void Start ()
	{
		// The dawn colors are applied at once only when a skybox material is assigned.
		if (SkyboxUpdate) {
			sunLight.color = sunColor[0];
			sunLight.intensity = sunIntensity[0];
		}
		// Keep this object alive across the scenes we navigate to
		DontDestroyOnLoad(gameObject);
		qualitySetting = QualitySettings.GetQualityLevel();
	}

	/// <summary>
	/// Time grows daySpeed per second and flags a transition once past the phase's integer value
	/// minus 45; at 315 it wraps to -45.
	/// </summary>
	void GetWorldTime() { worldTime += Time.deltaTime * daySpeed; if ((int)worldTime > (int)dayPhases - 45) { dayTimeTransition = true; if ((int)worldTime >= 315) { worldTime = -45; } } }
	
	// Update is called once per frame
	void Update ()
	{
		// Get the time of the day
		GetWorldTime();
		// Turn the sun around the world in an arc
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(Mathf.PingPong(worldTime, 180), 45f, 0), sunSmooth * Time.deltaTime);
		// Manage the day and night cycles
		switch (dayPhases) {
		case DayPhase.Dawn:
			if (dayTimeTransition) {
				dayTimeTransition = false;
				dayPhases = DayPhase.Day;
			} else {
				LerpLight(sunLight, sunIntensity[0], sunColor[0], fogDistances[0], dayTransition * Time.deltaTime);
			}
			break;
		case DayPhase.Day:
			if (dayTimeTransition) {
				dayTimeTransition = false;
				dayPhases = DayPhase.Dusk;
			} else {
				LerpLight(sunLight, sunIntensity[1], sunColor[1], fogDistances[1], dayTransition * Time.deltaTime);
			}
			break;
		case DayPhase.Dusk:
			if (dayTimeTransition) {
				dayTimeTransition = false;
				dayPhases = DayPhase.Night;
			} else {
				LerpLight(sunLight, sunIntensity[2], sunColor[2], fogDistances[2], dayTransition * Time.deltaTime);
			}
			break;
		case DayPhase.Night:
			if (dayTimeTransition) {
				dayTimeTransition = false;
				dayPhases = DayPhase.Dawn;
			} else {
				LerpLight(sunLight, sunIntensity[3], sunColor[3], fogDistances[3], dayTransition * Time.deltaTime);
			}
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// t is dayTransition times deltaTime, so each call closes a fraction of the gap. The indoor
	/// override returns before the skybox and fog updates. At quality level 0 the fog color follows
	/// the sun, and a fog end distance of 1 or less snaps to the target first.
	/// </summary>
	void LerpLight(Light sourceLight, float toInt, Color toCol, float toFog, float t) {
		// Determines the intensity of light during the day/night cycle, and updates the skybox to match if configured
		currentColor = Color.Lerp(sourceLight.color, toCol, t);
		currentIntensity = Mathf.Lerp(sourceLight.intensity, toInt, t);
		if (!overrideSunForIndoor) {
			sourceLight.color = currentColor;
			sourceLight.intensity = currentIntensity;
		} else {
			sourceLight.color = Color.clear;
			sourceLight.intensity = 0;
			return;
		}
		if (SkyboxUpdate) {
			SkyboxUpdate.SetColor("_Tint", sourceLight.color);
		}
		if (qualitySetting == 0 && !overrideSunForIndoor) {
			RenderSettings.fogColor = sourceLight.color;
		}
		if (updateFog && RenderSettings.fog) {
			if (RenderSettings.fogEndDistance <= 1) {
				RenderSettings.fogEndDistance = toFog;
			}
			currentFog = Mathf.Lerp(RenderSettings.fogEndDistance, toFog, t);
			RenderSettings.fogEndDistance = currentFog;
		}
	}
}
