using UnityEngine;

/// <summary>
/// A score multiplier pickup: a trigger whose physics material is named "Multiplier...". The
/// skater who rides through it gets "NEXT TRICK x factor" for the next trick (Game.ActivateMultiplier).
/// It is gone for respawnTime once collected, by either player. In a match the pickups are shown
/// only in the local player's own turn (showSelf).
/// </summary>
public class Multiplier : MonoBehaviour
{
    public int factor = 2;
    public float respawnTime = 10f;

    [HideInInspector]
    public int index;

    [HideInInspector]
    public bool showSelf = true;

    private float collectedTimeLeft;

    /// <summary>
    /// Takes the pickup away and returns the multiplier the next trick gets.
    /// </summary>
    public int Collected(bool byLocal)
    {
        collectedTimeLeft = respawnTime;
        UpdateState();
        return factor;
    }

    public bool IsAvailable()
    {
        return collectedTimeLeft <= 0f;
    }

    /// <summary>
    /// Shows the pickup (its renderers and its trigger) while it is available and it is the
    /// local player's turn.
    /// </summary>
    public void UpdateState()
    {
        bool show = showSelf && IsAvailable();
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
            renderer.enabled = show;
        foreach (Collider collider in GetComponents<Collider>())
            collider.enabled = show;
    }

    private void Update()
    {
        if (collectedTimeLeft > 0f)
        {
            collectedTimeLeft -= Time.deltaTime;
            if (collectedTimeLeft <= 0f)
                UpdateState();
        }
    }
}
