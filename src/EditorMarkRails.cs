/*
 * Editor helper that gives thin barriers and rails a generated RailController with start and end
 * RailPoints along their length. Candidates are MeshColliders named Barrier or Rail, or ones using
 * a physics material whose name starts with Rail. An earlier generated controller is replaced if
 * it is active. An inactive one is kept and blocks regeneration, so deactivating a generated
 * controller preserves it across reruns.
 */
using UnityEngine;

public class EditorMarkRails : MonoBehaviour
{
    public void CreateMarkers()
    {
        MeshCollider[] barriers = FindObjectsOfType<MeshCollider>();

        foreach (MeshCollider barrier in barriers)
        {
            if (barrier.transform.name.StartsWith("Barrier") || barrier.transform.name.StartsWith("Rail") || (barrier.sharedMaterial != null && barrier.sharedMaterial.name.StartsWith("Rail")))
            {
                {
                    // Passing true includes inactive children, which the keep-if-inactive rule
                    // depends on.
                    RailController[] railControllers = barrier.transform.GetComponentsInChildren<RailController>(true);
                    bool shouldGenerate = true;
                    foreach (RailController railController in railControllers)
                    {
                        if (railController.transform.name.EndsWith("(Generated)"))
                        {
                            if (railController.gameObject.activeSelf)
                            {
                                DestroyImmediate(railController.gameObject);
                            }
                            else
                            {
                                shouldGenerate = false;
                            }
                        }
                    }

                    // A collider counts as thin when its world bounds are under 1 unit wide on x
                    // or on z; if both are thin, the x branch below wins.
                    if (shouldGenerate && ((barrier.bounds.extents.x < 0.5f) || (barrier.bounds.extents.z < 0.5f)))
                    {
                        GameObject railController = new GameObject("RailController (Generated)");
                        railController.transform.SetParent(barrier.transform);
                        railController.transform.localPosition = Vector3.zero;
                        railController.transform.localRotation = Quaternion.identity;
                        RailController rc = railController.AddComponent<RailController>();

                        GameObject railPoint = new GameObject("RailPoint (Start)");
                        railPoint.transform.SetParent(rc.transform);
                        if ((barrier.bounds.extents.x < 0.5f))
                        {
                            // Points sit on the top face, centred across the thin axis and at the
                            // two ends of the long axis. For bounds x 9.8 to 10.2, top y 2 and z 2
                            // to 8, the start is (10, 2, 2) and the end is (10, 2, 8).
                            railPoint.transform.position = new Vector3((barrier.bounds.min.x + barrier.bounds.max.x) / 2f, barrier.bounds.max.y, barrier.bounds.min.z);
                        }
                        else
                        {
                            railPoint.transform.position = new Vector3(barrier.bounds.min.x, barrier.bounds.max.y, (barrier.bounds.min.z + barrier.bounds.max.z) / 2f);
                        }
                        railPoint.AddComponent<RailPoint>();

                        railPoint = new GameObject("RailPoint (End)");
                        railPoint.transform.SetParent(rc.transform);
                        if ((barrier.bounds.extents.x < 0.5f))
                        {
                            railPoint.transform.position = new Vector3((barrier.bounds.min.x + barrier.bounds.max.x) / 2f, barrier.bounds.max.y, barrier.bounds.max.z);
                        }
                        else
                        {
                            railPoint.transform.position = new Vector3(barrier.bounds.max.x, barrier.bounds.max.y, (barrier.bounds.min.z + barrier.bounds.max.z) / 2f);
                        }
                        railPoint.AddComponent<RailPoint>();

                        // continue skips the log below, so the log fires both for wide colliders
                        // and for ones kept by an inactive generated controller.
                        continue;
                    }
                    Debug.Log("##### Not generated for: " + barrier.name, barrier);
                }
            }
        }
    }
}
