using UnityEngine;

/// <summary>
/// Underlying values are 0, 1 and 2 in this order.
/// </summary>
public enum AIMode {
	//during your life, all of these will happen...
	Idle,
	Alert,
	Combat
}

/// <summary>
/// Values step by 90 up to 360. Casting numbers to DayPhase relies on them.
/// </summary>
public enum DayPhase {
	//that's a lot of time...
	Dawn = 90,
	Day = 180,
	Dusk = 270,
	Night = 360
}
