using UnityEngine;

/// <summary>
/// A place where a skater starts a run. Each level has its pairs by startPositionIndex (the
/// level definition's levelStartPositionIndex, or the tutorial step); secondPlayer marks the
/// one of player 2.
/// </summary>
public class StartPosition : MonoBehaviour
{
    /// <summary>
    /// The heading the board starts with, in the skateboard's rot3d degrees.
    /// </summary>
    public float rotation;
    public int startPositionIndex;
    public bool secondPlayer;

    public Vector3 position
    {
        get { return transform.position; }
    }
}
