/*
 * Editor helper that scans every MeshRenderer in the scene and prepares ramp and rail objects for
 * domination scoring. For each match it first removes DominationData components and generated
 * trigger children from an earlier run, so reruns do not pile up duplicates. It then adds a fresh
 * DominationData and a child trigger collider built from the object's own mesh.
 */
using UnityEngine;

public class EditorDomination : MonoBehaviour
{
    public Mesh cube;
    public PhysicMaterial material;

    public void CreateDominationTriggers()
    {
        MeshRenderer[] meshRenderers = FindObjectsOfType<MeshRenderer>();

        foreach (MeshRenderer meshRenderer in meshRenderers)
        {
            // Names starting with Ramp qualify except those starting with RampMiddle; any name
            // starting with Rail qualifies.
            if ((meshRenderer.transform.name.StartsWith("Ramp") && !meshRenderer.transform.name.StartsWith("RampMiddle")) || (meshRenderer.transform.name.StartsWith("Rail")))
            {
                // First, lets remove old ones
                DominationData[] dominationDatas = meshRenderer.transform.GetComponentsInChildren<DominationData>();
                foreach (DominationData dominationData in dominationDatas)
                {
                    DestroyImmediate(dominationData);
                }
                MeshCollider[] meshColliders = meshRenderer.transform.GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider meshCollider in meshColliders)
                {
                    // Only trigger colliders whose object name ends in (Generated) are removed, so
                    // hand-made colliders in the hierarchy survive.
                    if (meshCollider.isTrigger && meshCollider.transform.name.EndsWith("(Generated)"))
                    {
                        DestroyImmediate(meshCollider.gameObject);
                    }
                }

                // Add data
                meshRenderer.gameObject.AddComponent<DominationData>();

                GameObject domination = new GameObject("Domination (Generated)");
                domination.transform.SetParent(meshRenderer.transform);
                // The identity local transform makes the trigger line up with the parent's
                // rendered mesh.
                domination.transform.localPosition = Vector3.zero;
                domination.transform.localScale = Vector3.one;
                domination.transform.localRotation = Quaternion.identity;
                MeshCollider triggerCollider = domination.AddComponent<MeshCollider>();
                // Unity only lets a MeshCollider act as a trigger when it is convex, so the
                // trigger follows the mesh's convex hull rather than its exact shape.
                triggerCollider.convex = true;
                triggerCollider.isTrigger = true;
                triggerCollider.inflateMesh = true;
                triggerCollider.skinWidth = 0.1f;
                triggerCollider.sharedMesh = meshRenderer.transform.GetComponent<MeshFilter>().sharedMesh;
                triggerCollider.sharedMaterial = material;
            }
        }
    }
}
