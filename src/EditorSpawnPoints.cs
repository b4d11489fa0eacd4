/*
 * Generates spawn points along the edge of this object's renderer bounds; the renderer marks the
 * area in the editor and is hidden when play starts. CreateSpawnPoints removes earlier generated
 * children and walks the four edges. CreateSpawnPoint keeps a point only where a downward ray hits
 * ground that is not rail or ramp and nothing nearby rises above it.
 */
using UnityEngine;

public class EditorSpawnPoints : MonoBehaviour
{
    private void Awake()
    {
        GetComponent<MeshRenderer>().enabled = false;
    }

    public void CreateSpawnPoints()
    {
        Transform[] transforms = gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform transform in transforms)
        {
            if (transform.name.EndsWith("(Generated)"))
            {
                DestroyImmediate(transform.gameObject);
            }
        }

        Vector3 min = GetComponent<MeshRenderer>().bounds.min;
        Vector3 max = GetComponent<MeshRenderer>().bounds.max;
        // The step is a twentieth of the edge but at least 1.5. A 40-unit edge gives step 2; a
        // 10-unit edge gives step 1.5 and points at offsets 0 to 9.
        for (float x = min.x; x <= max.x; x += Mathf.Max((max.x - min.x) / 20f, 1.5f))
        {
            CreateSpawnPoint(x, min.z);
            CreateSpawnPoint(x, max.z);
        }

        for (float z = min.z; z <= max.z; z += Mathf.Max((max.z - min.z) / 20f, 1.5f))
        {
            CreateSpawnPoint(min.x, z);
            CreateSpawnPoint(max.x, z);
        }
    }

    void CreateSpawnPoint(float x, float z)
    {
        int count = 0;
        RaycastHit raycastHit;

        // Rays start at height 99 and ignore layer 8 and trigger colliders.
        if (!Physics.Raycast(new Vector3(x, 99f, z), Vector3.down, out raycastHit, 999f, ~(1 << 8), QueryTriggerInteraction.Ignore))
        {
            return;
        }

        if (raycastHit.collider.sharedMaterial != null && (raycastHit.collider.sharedMaterial.name.StartsWith("Rail") || raycastHit.collider.sharedMaterial.name.StartsWith("Ramp")))
        {
            return;
        }

        float pointY = raycastHit.point.y + 0.1f;
        // Samples a 4 by 4 area at 0.05 spacing, about 6400 rays. Any hit more than 0.2 above the
        // ground point rejects the spot.
        for (float x2 = x - 2; x2 < x + 2; x2 += 0.05f)
        {
            for (float z2 = z - 2; z2 < z + 2; z2 += 0.05f)
            {
                if (!Physics.Raycast(new Vector3(x2, 99f, z2), Vector3.down, out raycastHit, 999f, ~(1 << 8), QueryTriggerInteraction.Ignore))
                {
                    continue;
                }
                if (raycastHit.point.y > (pointY + 0.1f))
                {
                    count++;
                }
            }
        }
        if (count == 0)
        {
            GameObject spawnPoint = new GameObject("SpawnPoint (Generated)");
            spawnPoint.transform.SetParent(transform);
            spawnPoint.transform.localPosition = Vector3.zero;
            spawnPoint.transform.localRotation = Quaternion.identity;
            spawnPoint.transform.position = new Vector3(x, pointY, z);
            spawnPoint.AddComponent<SpawnPoint>();
        }
    }
}
