using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flying coins: Spawn sends count coins, one every interval, from a start to a target; each
/// flies for flightTime and is gone on arrival. Active while coins are still to come or flying.
/// </summary>
public class CoinMover : MonoBehaviour
{
	public GameObject prefabCoin;
	public Transform origin;
	public Transform target;
	public int count = 10;
	public float interval = 0.05f;
	public float flightTime = 0.6f;

	private class Coin
	{
		public GameObject gameObject;
		public float time;
	}

	private readonly List<Coin> coins = new List<Coin>();
	private Transform from;
	private Transform to;
	private int coinsToSpawn;
	private float spawnTimer;

	/// <summary>
	/// Starts the coins; a null start or target falls back to origin and target, then to this
	/// transform.
	/// </summary>
	public void Spawn(Transform from = null, Transform to = null)
	{
		Reset();
		this.from = from != null ? from : (origin != null ? origin : transform);
		this.to = to != null ? to : (target != null ? target : transform);
		coinsToSpawn = count;
		spawnTimer = 0f;
	}

	/// <summary>
	/// No more coins start; those flying finish.
	/// </summary>
	public void Stop()
	{
		coinsToSpawn = 0;
	}

	/// <summary>
	/// Stops and removes every coin at once.
	/// </summary>
	public void Reset()
	{
		coinsToSpawn = 0;
		foreach (Coin coin in coins)
		{
			if (coin.gameObject != null)
			{
				Destroy(coin.gameObject);
			}
		}
		coins.Clear();
	}

	public bool IsActive()
	{
		return coinsToSpawn > 0 || coins.Count > 0;
	}

	void Update()
	{
		spawnTimer -= Time.deltaTime;
		while (coinsToSpawn > 0 && spawnTimer <= 0f)
		{
			Coin coin = new Coin();
			if (prefabCoin != null)
			{
				coin.gameObject = Instantiate(prefabCoin, transform, false);
				coin.gameObject.SetActive(true);
				coin.gameObject.transform.position = from.position;
			}
			coins.Add(coin);
			coinsToSpawn--;
			spawnTimer += interval;
		}

		for (int i = coins.Count - 1; i >= 0; i--)
		{
			Coin coin = coins[i];
			coin.time += Time.deltaTime;
			float t = Mathf.Clamp01(coin.time / flightTime);
			if (coin.gameObject != null)
			{
				coin.gameObject.transform.position = Vector3.Lerp(from.position, to.position, t);
			}
			if (t >= 1f)
			{
				if (coin.gameObject != null)
				{
					Destroy(coin.gameObject);
				}
				coins.RemoveAt(i);
			}
		}
	}
}
