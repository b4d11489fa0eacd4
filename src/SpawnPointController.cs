using UnityEngine;

/// <summary>
/// Holds the SpawnPoint markers below it and picks the one closest to where a skater fell off.
/// </summary>
public class SpawnPointController : MonoBehaviour
{
    /// <summary>
    /// The closest spawn point below this controller. Never Vector3.zero, which ResetSkater takes
    /// as "reset in place": without spawn points it is the controller's own position, nudged up
    /// if that is the origin.
    /// </summary>
    public Vector3 GetClosestSpawnPoint(Vector3 position)
    {
        Vector3 closest = transform.position;
        float closestDistance = float.MaxValue;
        foreach (SpawnPoint spawnPoint in GetComponentsInChildren<SpawnPoint>())
        {
            float distance = (spawnPoint.transform.position - position).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closest = spawnPoint.transform.position;
            }
        }
        if (closest == Vector3.zero)
        {
            closest = new Vector3(0f, 0.1f, 0f);
        }
        return closest;
    }
}
