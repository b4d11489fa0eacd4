using UnityEngine;

/// <summary>
/// Plays the background music and the one-shot sounds of the menus and the game. While
/// muteAllAudio is set (kept in GameEngineStorage), nothing plays.
/// </summary>
[Prefab("GameEngineAudio")]
public class GameEngineAudio : GameEngineSingleton<GameEngineAudio>
{
    public AudioSource audioSourceBackground;
    public AudioSource audioSourceEffects;
    public AudioClip audioClipClick;
    [HideInInspector]
    public AudioListener audioListener;

    // Background volume fade
    private float fadeStartVolume;
    private float fadeTargetVolume;
    private float fadeDuration;
    private float fadeTimeLeft;

    public bool muteAllAudio
    {
        get { return GameEngineSingleton<GameEngineStorage>.Instance.plist.getBool("MuteAllAudio", false); }
        set
        {
            GameEngineSingleton<GameEngineStorage>.Instance.plist.setBool("MuteAllAudio", value);
            GameEngineSingleton<GameEngineStorage>.Instance.Save();
        }
    }

    void Awake()
    {
        audioSourceBackground.loop = true;
    }

    void Update()
    {
        if (fadeTimeLeft <= 0)
            return;

        fadeTimeLeft -= Time.unscaledDeltaTime;
        audioSourceBackground.volume = fadeTimeLeft <= 0 ? fadeTargetVolume : Mathf.Lerp(fadeTargetVolume, fadeStartVolume, fadeTimeLeft / fadeDuration);
    }

    // --------------------------------------------------
    // The callers' flag (Click(true) on back and tab buttons, PlayOneShot(clip, true) for
    // notices and purchases) changes nothing in how the sound plays.
    public void Click(bool flag = false)
    {
        PlayOneShot(audioClipClick);
    }

    public void PlayOneShot(AudioClip clip, bool flag = false)
    {
        if (muteAllAudio || clip == null)
            return;
        audioSourceEffects.PlayOneShot(clip);
    }

    // --------------------------------------------------
    public void PlayBackgroundMusic()
    {
        if (muteAllAudio || audioSourceBackground.isPlaying)
            return;
        audioSourceBackground.Play();
    }

    public void StopBackgroundMusic()
    {
        audioSourceBackground.Stop();
    }

    public bool IsBackgroundMusicPlaying()
    {
        return audioSourceBackground.isPlaying;
    }

    public void SetBackGroundMusicVolume(float volume, float fadeTime = 0.5f)
    {
        fadeStartVolume = audioSourceBackground.volume;
        fadeTargetVolume = volume;
        fadeDuration = fadeTime;
        fadeTimeLeft = fadeTime;
        if (fadeTime <= 0)
            audioSourceBackground.volume = volume;
    }

    public float GetBackGroundMusicVolume()
    {
        return audioSourceBackground.volume;
    }
}
