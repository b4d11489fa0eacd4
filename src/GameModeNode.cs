/*
 * A MonoBehaviour with no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using PlayFab.ClientModels;
using PlayFab;

public class GameModeNode : MonoBehaviour {

}
