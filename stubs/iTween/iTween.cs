// Stand-in for the iTween tween library: not iTween's code. There is no animation here, so a tween leaves the object as it is.
using UnityEngine;

public static class iTween {
	public static void PunchScale(GameObject target, Vector3 amount, float time) {
	}
}
