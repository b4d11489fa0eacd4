/*
 * Plays a sprite-sheet animation on this renderer's main texture while keeping the object upright
 * and fixed above ghostHead. Awake scales the texture to one cell of a colCount by rowCount grid.
 * LateUpdate then picks the cell from the clock every frame, restores the rotation captured at
 * start and moves the object to the head.
 */
using UnityEngine;

public class GhostFire : MonoBehaviour
{
    public int colCount = 4;
    public int rowCount = 4;

    public int rowNumber;
    public int colNumber;
    /// <summary>
    /// Number of cells cycled through, counted from the start cell set by rowNumber and colNumber.
    /// </summary>
    public int totalCells = 4;
    public int fps = 10;
    private Vector3 orgRotation;
    private Vector2 size;

    public Transform ghostHead;
    public Vector3 positionOffset;

    private void Awake()
    {
        // World rotation captured once; every frame reapplies it, so the sprite ignores any parent
        // rotation.
        orgRotation = transform.rotation.eulerAngles;
        // With the default 4 by 4 grid, each cell covers 0.25 of the texture in each direction.
        float x = 1.0f / colCount;
        float y = 1.0f / rowCount;

        size = new Vector2( x, y );

        // Accessing material gives this renderer its own material instance, so tiling and offset
        // do not affect other objects.
        GetComponent<Renderer>().material.SetTextureScale( "_MainTex", size );
    }

    private void LateUpdate()
    {
        SetSpriteAnimation( colCount, rowCount, rowNumber, colNumber, totalCells, fps );
    }

    private void SetSpriteAnimation( int colCount, int rowCount, int rowNumber, int colNumber, int totalCells, int fps )
    {
        // Calculate index
        int index = (int)( Time.time * fps );
        // Repeat when exhausting all cells
        index = index % totalCells;

        // Split into horizontal and vertical index
        int uIndex = index % colCount;
        // For example, with fps 10 at 0.35 seconds the index is 3; with totalCells 4 and colCount
        // 4 that gives uIndex 3 and vIndex 0.
        int vIndex = index / colCount;

        // Build offset
        // v coordinate is the bottom of the image in opengl so we need to invert.
        float offsetX = ( uIndex + colNumber ) * size.x;
        // Rows count down from the top of the texture. Row 0 with a cell size of 0.25 gives
        // offsetY 0.75, so the earlier example lands at offset (0.75, 0.75) when rowNumber and
        // colNumber are 0.
        float offsetY = 1.0f - size.y - ( vIndex + rowNumber ) * size.y;
        Vector2 offset = new Vector2( offsetX, offsetY );

        GetComponent<Renderer>().material.SetTextureOffset( "_MainTex", offset );

        transform.rotation = Quaternion.Euler( orgRotation );

        if ( ghostHead != null )
        {
            // Follows the head half a unit along its up axis, plus positionOffset. Running in
            // LateUpdate reads the head after this frame's movement.
            transform.position = ghostHead.position + ghostHead.up * 0.5f + positionOffset;
        }
    }
}
