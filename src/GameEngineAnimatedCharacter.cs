using UnityEngine;

/// <summary>
/// A rider's character model: the right hand that holds the trophy, and the body parts that
/// fall as a ragdoll while the rider faints and are put back in their pose after.
/// </summary>
public class GameEngineAnimatedCharacter : MonoBehaviour
{
    public Transform transformRightHand;
    public Rigidbody[] ragdollBodyParts;
    public bool isRagdoll;

    Vector3[] poseLocalPosition;
    Quaternion[] poseLocalRotation;

    void Awake()
    {
        poseLocalPosition = new Vector3[ragdollBodyParts.Length];
        poseLocalRotation = new Quaternion[ragdollBodyParts.Length];
        for (int i = 0; i < ragdollBodyParts.Length; i++)
        {
            poseLocalPosition[i] = ragdollBodyParts[i].transform.localPosition;
            poseLocalRotation[i] = ragdollBodyParts[i].transform.localRotation;
            ragdollBodyParts[i].isKinematic = true;
        }
    }

    public void EnableRagdoll(Vector3 velocity)
    {
        isRagdoll = true;
        foreach (Rigidbody rb in ragdollBodyParts)
        {
            rb.isKinematic = false;
            rb.velocity = velocity;
        }
    }

    public void DisableRagdoll()
    {
        isRagdoll = false;
        for (int i = 0; i < ragdollBodyParts.Length; i++)
        {
            ragdollBodyParts[i].velocity = Vector3.zero;
            ragdollBodyParts[i].isKinematic = true;
            ragdollBodyParts[i].transform.localPosition = poseLocalPosition[i];
            ragdollBodyParts[i].transform.localRotation = poseLocalRotation[i];
        }
    }
}
