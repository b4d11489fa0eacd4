/*
 * A component with only an empty Start; it holds no data and has no behaviour.
 */
using UnityEngine;

public class RailPoint : MonoBehaviour {

	void Start () {
	
	}

}
