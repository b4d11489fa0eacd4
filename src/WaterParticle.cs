/*
 * Randomizes the big splash's start size to between 4 and 7 and destroys itself after 2.5 s.
 */
using UnityEngine;

public class WaterParticle : MonoBehaviour {
	public AudioSource 				audioSplash;
	public ParticleSystem 			particleSplashBig;
				
	public void Awake()
	{
		particleSplashBig.startSize = Random.Range(4.0f, 7.0f);

		Destroy(gameObject, 2.5f);
	}
}
