/*
 * Serializable pairs that link a name to a sprite or to an audio clip.
 */
using System;
using UnityEngine;

[System.Serializable]
public class MenuTitleNewsImages
{
    public string name;
    public Sprite sprite;
}
[System.Serializable]
public class MenuTitleNewsSounds
{
    public string name;
    public AudioClip audioClip;
}
