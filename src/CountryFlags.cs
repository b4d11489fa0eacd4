/*
 * Asset holding flag sprites, each found by an ISO country code matched case-insensitively against
 * the sprite's name.
 */
using System;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "CountryFlags", menuName = "Zendator/Create CountryFlags", order = 1)]
public class CountryFlags: ScriptableObject {



	public Sprite[] countryFlags;


	public Sprite GetFlagForCountryCode(string isoCountryCode)
	{
		// An empty or null code, like one with no matching sprite, returns null.
		if (String.IsNullOrEmpty (isoCountryCode))
			return null;

		isoCountryCode = isoCountryCode.ToLower ();    

		// Linear scan, so the first sprite with a matching name wins.
		foreach (var countryFlag in countryFlags) {
			if (countryFlag.name.ToLower () == isoCountryCode) 		{
					return countryFlag;
			}
		}

		return null;
	}

}
