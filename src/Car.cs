using UnityEngine;

/// <summary>
/// A parked car: a board crashing into it (a collider with a "GroundCar" material below it)
/// makes it rock on its springs for a moment.
/// </summary>
public class Car : MonoBehaviour
{
    public float shakeTime = 0.6f;
    public float shakeAngle = 2f;

    private float shakeLeft;
    private Quaternion restRotation;

    public void Shake()
    {
        if (shakeLeft <= 0f)
        {
            restRotation = transform.localRotation;
        }
        shakeLeft = shakeTime;
    }

    private void Update()
    {
        if (shakeLeft <= 0f)
            return;

        shakeLeft -= Time.deltaTime;
        if (shakeLeft <= 0f)
        {
            transform.localRotation = restRotation;
            return;
        }
        // A damped rocking, about four swings a second.
        float angle = shakeAngle * (shakeLeft / shakeTime) * Mathf.Sin(shakeLeft * 25f);
        transform.localRotation = restRotation * Quaternion.Euler(angle, 0f, 0f);
    }
}
