/*
 * On Awake, disables every listed object and then re-enables a random count of distinct ones,
 * between minAmount and maxAmount inclusive.
 */
using UnityEngine;

public class RandomObjectEnabler : MonoBehaviour {

	public GameObject[] gameObjects;
	public int minAmount;
	public int maxAmount;

	void Awake () {
		System.Collections.Generic.List<GameObject> remaining = new System.Collections.Generic.List<GameObject> (gameObjects);

		// The +1 is needed because Random.Range excludes the integer maximum. Example: with min 1,
		// max 3 and two objects, a roll of 3 enables both and then stops when none remain.
		int numberToAdd = Random.Range (minAmount, maxAmount + 1);

		foreach (GameObject go in gameObjects) {
			go.SetActive (false);
		}

		for (; numberToAdd > 0; numberToAdd--) {
			if (remaining.Count == 0) {
				break;
			}
			GameObject go = remaining [Random.Range (0, remaining.Count)];
			remaining.Remove (go);

			go.SetActive (true);
		}
	}

}
