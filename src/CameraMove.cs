using UnityEngine;

/// <summary>
/// The main camera: Follow sets where it should be (the target plus basePos, moved by zoom and
/// the run's offsets), LateUpdateCamera glides there after everything moved and adds the
/// hover sway and the shake. Without a Follow in the frame (the intro orbit) it leaves the camera
/// where Game put it.
/// </summary>
public class CameraMove : MonoBehaviour {

	public Vector3 basePos = new Vector3 (0f, 8.7f, -11f);
	public Quaternion orgRotation = Quaternion.identity;
	public bool hover;
	public bool moveUp;
	public float maxX;		// 0 = none; else the camera goes no further right than this

	Vector3 followPosition;
	Vector3 smoothPosition;
	bool followed;
	bool following;
	float moveX;
	float moveUpOffset;
	float shake;
	float hoverTime;

	public void Follow (GameObject target, float zoomIn, float moveX, float moveZ, float baseY, float baseZ) {
		this.moveX = moveX;
		Vector3 position = target.transform.position;
		float x = position.x + moveX;
		if (maxX != 0) {
			x = Mathf.Min (x, maxX + moveX);
		}
		// Zooming in brings the camera nearer and a little lower.
		followPosition = new Vector3 (x, position.y + baseY - zoomIn * 0.5f, position.z + baseZ + zoomIn + moveZ);
		followed = true;
	}

	public float getMoveX () {
		return moveX;
	}

	public void Shake (float strength) {
		shake = Mathf.Max (shake, strength * 0.1f);
	}

	public void LateUpdateCamera () {
		if (!followed) {
			following = false;
			return;
		}
		followed = false;
		if (!following) {
			smoothPosition = transform.position;
			following = true;
		}

		float factor = Mathf.Min (1f, 0.1f * Game.deltaTimeFactor);
		moveUpOffset = Mathf.Lerp (moveUpOffset, moveUp ? 3f : 0f, factor);
		smoothPosition = Vector3.Lerp (smoothPosition, followPosition + new Vector3 (0f, moveUpOffset, 0f), factor);

		Vector3 offset = Vector3.zero;
		if (hover) {
			hoverTime += Time.deltaTime;
			offset += new Vector3 (Mathf.Sin (hoverTime * 0.5f) * 0.3f, Mathf.Sin (hoverTime * 0.8f) * 0.15f, 0f);
		}
		if (shake > 0.001f) {
			offset += new Vector3 (Random.Range (-shake, shake), Random.Range (-shake, shake), 0f);
			shake *= 0.9f;
		}
		else {
			shake = 0;
		}

		transform.position = smoothPosition + offset;
		transform.rotation = orgRotation;
	}
}
