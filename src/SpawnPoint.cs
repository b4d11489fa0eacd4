using UnityEngine;

/// <summary>
/// Marker component: a place where a skater who fell off the level is put back (made by
/// EditorSpawnPoints, collected by SpawnPointController).
/// </summary>
public class SpawnPoint : MonoBehaviour {

}
