/*
 * Holds a domination material and its replacement, with no behaviour.
 */
using UnityEngine;

public class DominationMaterialReplace : MonoBehaviour {

	public Material materialDomination;
	public Material materialDominationReplace;

}
