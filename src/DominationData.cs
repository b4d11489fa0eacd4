/*
 * Holds local and opponent ramp scores and which side owns it.
 */
using UnityEngine;

public class DominationData : MonoBehaviour
{
	public int rampScore;
	public int rampScoreOpponent;

	public bool isLocalOwner;
	public bool isOpponentOwner;
}
