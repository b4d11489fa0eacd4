/*
 * Trigger volume that spawns a splash, with randomized volume and pitch, where a collider enters,
 * at most once per minDelayBetweenEffects.
 */
using UnityEngine;

public class Water : MonoBehaviour {
	public WaterParticle 	prefabWaterEffect;
	
	public float			minDelayBetweenEffects = 1.5f;
	public float				volumeMin = 0.9f;
	public float				volumeMax = 1.0f;

	public AudioClip		waterAudioClip;
	
	float 					timeUntilNextEffect = 0;

	public void Update ()
	{
		// The value keeps falling below zero, and any value at or below zero lets the next entry
		// splash.
		timeUntilNextEffect -= Time.deltaTime;
	}
    
	public void OnTriggerEnter (Collider collider)
	{
		if(timeUntilNextEffect > 0)
		{
			return;
		}

		timeUntilNextEffect = minDelayBetweenEffects;
						
		Vector3 position = collider.gameObject.transform.position;
		// The splash takes the entering object's x and z but this object's height.
		position.y = transform.position.y;
		GameObject particleObj = Instantiate(prefabWaterEffect.gameObject, position, Quaternion.identity);
		WaterParticle waterParticle = particleObj.GetComponent<WaterParticle>();
		waterParticle.audioSplash.clip = waterAudioClip;
		waterParticle.audioSplash.volume = Random.Range(volumeMin, volumeMax);
		waterParticle.audioSplash.pitch = Random.Range(0.9f, 1.1f);
		waterParticle.audioSplash.Play();
	}
}
