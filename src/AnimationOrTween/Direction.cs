/*
 * Names playback directions as signed steps: reverse, toggle, forward.
 */
namespace AnimationOrTween {
	public enum Direction {
		Reverse = -1,
		Toggle = 0,
		Forward = 1
	}
}
