/*
 * Scrolls a wave shader in both edit and play mode. Each frame it reads wave speed and scale from
 * the shared material and writes a wave offset wrapped into the range 0 to 1.
 */
using UnityEngine;

namespace UnityStandardAssets.Water
{
    [ExecuteInEditMode]
    public class WaterBasic : MonoBehaviour
    {
        void Update()
        {
            Renderer renderer = GetComponent<Renderer>();
            if (!renderer)
            {
                return;
            }
        
            Material mat = renderer.sharedMaterial;
            if (!mat)
            {
                return;
            }

            Vector4 waveSpeed = mat.GetVector("WaveSpeed");
            float waveScale = mat.GetFloat("_WaveScale");

            float t = (Time.time/20.0f);

            // At Time.time 40 and scale 0.5, a speed of 3 gives 3 × 2 × 0.5 = 3, which wraps to 0.
            Vector4 offset4 = waveSpeed * (t * waveScale);
            Vector4 offsetClamped = new Vector4(
                Mathf.Repeat(offset4.x, 1.0f),
                Mathf.Repeat(offset4.y, 1.0f),
                Mathf.Repeat(offset4.z, 1.0f),
                Mathf.Repeat(offset4.w, 1.0f)
                );
            mat.SetVector("_WaveOffset", offsetClamped);
        }
    }
}
