/*
 * Animates one falling glitter particle. Activate places it at a random x on a start line and
 * picks a random colour, speeds, spin and size. Update moves it down until it reaches the
 * deactivation line, then disables its GameObject. While falling, its y scale swings between near
 * zero and its base scale, giving a flipping look.
 */
using UnityEngine;
using UnityEngine.UI;

public class Glitter : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// World y at or below which the particle switches itself off; set by Activate.
    /// </summary>
    private float deactivationY;
    private float fallSpeed;
    private float sideSpeed;
    private float rotationChange;
    private float baseScale = 1;
    private enum ScaleMode
    {
        Grow,
        Shrink
    }
    private float scaleSpeed = 1;
    /// <summary>
    /// The particle starts shrinking; Update flips the mode at each bound.
    /// </summary>
    private ScaleMode scaleMode = ScaleMode.Shrink;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.position;

        // Deactivation happens on the first frame at or below deacY, and that frame does not move
        // the particle.
        if ( pos.y <= deactivationY )
        {
            Deactivate();
        }
        else
        {
            // fallSpeed is negative, so y decreases; both speeds are per second through deltaTime.
            pos.y += fallSpeed * Time.deltaTime;
            pos.x += sideSpeed * Time.deltaTime;

            transform.position = pos;
            transform.Rotate( new Vector3( 0, 0, rotationChange * Time.deltaTime ) );

            Vector3 scale = transform.localScale;

            // The y scale changes by scaleSpeed each frame. For example, with baseScale 0.8 and
            // scaleSpeed 0.2 it goes 0.6, 0.4, 0.2; then 0.0 is below 0.05, so the mode flips to
            // Grow and the scale stays at 0.2 that frame.
            switch ( scaleMode )
            {
                case ScaleMode.Shrink:
                    scale.y -= scaleSpeed;
                    if ( scale.y < 0.05f )
                    {
                        scaleMode = ScaleMode.Grow;
                    }
                    else
                    {
                        transform.localScale = scale;
                    }
                    break;

                case ScaleMode.Grow:
                    scale.y += scaleSpeed;
                    if ( scale.y > baseScale )
                    {
                        scaleMode = ScaleMode.Shrink;
                    }
                    else
                    {
                        transform.localScale = scale;
                    }
                    break;
            }
        }
    }

    public void Activate( float minX, float maxX, float actY, float deacY )
    {
        float x = Random.Range( minX, maxX );

        transform.position = new Vector3( x, actY );

        // The colour is set on a UI Image on the same object.
        Image image = GetComponent<Image>();

        // Integer Random.Range excludes 3, so exactly one of the three colours is chosen.
        int choice = Random.Range( 0, 3 );
        if ( choice == 0 )
        {
            image.color = new Color32( 255, 0, 0, 222 );
        }
        else if ( choice == 1 )
        {
            image.color = new Color32( 50, 50, 255, 222 );
        }
        else if ( choice == 2 )
        {
            image.color = new Color32( 255, 255, 255, 222 );
        }

        // actY is passed with 320..640 and 0.5..1 to GameEngineMath.ScaleValueWithSource, and both
        // speeds are multiplied by the returned factor.
        float scaleSource = GameEngineMath.ScaleValueWithSource( actY, 320, 640, 0.5f, 1 );

        // An integer range, so the spin is -60 to 59 degrees per second.
        rotationChange = Random.Range( -60, 60 );
        fallSpeed = Random.Range( -220f, -170f ) * scaleSource;
        sideSpeed = Random.Range( -100f, 100f ) * scaleSource;

        baseScale = Random.Range( 0.7f, 1 );
        // Starts at full base scale on all axes, shrinking first.
        transform.localScale = new Vector3( baseScale, baseScale, baseScale );
        scaleMode = ScaleMode.Shrink;
        // The per-frame y-scale step lies between 0.12 and 0.22.
        scaleSpeed = Random.Range( 6f, 11f ) * 0.02f;

        deactivationY = deacY;
    }

    private void Deactivate()
    {
        gameObject.SetActive( false );
    }
}
