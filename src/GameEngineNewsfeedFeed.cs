/*
 * Plain data holder for one newsfeed item: enabled flag, name, link and analytics URLs, and
 * landscape and portrait images, each as a URL, a local file name and path, and a loaded texture.
 */
using UnityEngine;

public class GameEngineNewsfeedFeed
{
    public bool         isEnabled;
    public string       name;
    public string       imageLocalFileNameLandscape;
    public string       imageLocalFilePathLandscape;
    public string       imageLocalFileNamePortrait;
    public string       imageLocalFilePathPortrait;
    public string       imageUrlLandscape;
    public string       imageUrlPortrait;
    public string       linkUrl;
    public string       linkAnalyticsUrl;
    public Texture2D    imageTextureLandscape;
    public Texture2D    imageTexturePortrait;
}
