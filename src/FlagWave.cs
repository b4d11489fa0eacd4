using UnityEngine;

public class FlagWave : MonoBehaviour {

	private Vector3 org;
	public int startAngle;
	private float start;
	private float ang;
	// Use this for initialization
	void Start () {
		org = transform.localRotation.eulerAngles;
		start = startAngle * Mathf.Deg2Rad;
	}
	
	// Update is called once per frame
	void Update () {
		// Unscaled time keeps the flag moving when timeScale is zero or changed.
		ang += Time.unscaledDeltaTime * 8;
		// The z angle swings between 0 and 2 degrees on top of the original rotation; startAngle
		// shifts the phase between flags.
		transform.localRotation = Quaternion.Euler(org.x,org.y,org.z+(Mathf.Sin(start+ang)*1)+1);
	}
}
