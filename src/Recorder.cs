using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The replay recorder, on the scene object named "Recorder". Each recorded frame keeps, for every
/// object added, what its RecordObject flags ask for (position and scale, rotation, world or local
/// values, active state, sprite renderer state) in ring buffers of Defs.recordFrames frames, and
/// the recordable sounds played in it. SaveObjects keeps the live state and starts the playback
/// (run in Update while Game.playbackModeActive); RestoreObjects puts the live state back.
/// </summary>
public class Recorder : MonoBehaviour
{
    [HideInInspector]
    public Game game;

    private List<RecordObject> recordObjects = new List<RecordObject>();
    private Dictionary<RecordObject, bool[]> activeStates = new Dictionary<RecordObject, bool[]>();

    private float[] frameTimes = new float[Defs.recordFrames];
    private float[] frameDeltas = new float[Defs.recordFrames];
    private List<KeyValuePair<AudioClip, float>>[] frameClips = new List<KeyValuePair<AudioClip, float>>[Defs.recordFrames];

    // Frames recorded so far; the current one is written at framesRecorded % recordFrames.
    private int framesRecorded;

    private int playFrame;
    private float playClock;
    private float savedTime;

    private static bool Has(RecordObject.RecordFlags flags, RecordObject.RecordFlags flag)
    {
        return flag != RecordObject.RecordFlags.RecordNone && (flags & flag) == flag;
    }

    private static bool RecordsPosition(RecordObject o)
    {
        return Has(o.recordFlags, RecordObject.RecordFlags.RecordPosition);
    }

    private static bool RecordsRotation(RecordObject o)
    {
        return Has(o.recordFlags, RecordObject.RecordFlags.RecordRotation);
    }

    private static bool RecordsActiveState(RecordObject o)
    {
        return Has(o.recordFlags, RecordObject.RecordFlags.RecordEnabled);
    }

    private static bool IsLocal(RecordObject o)
    {
        return Has(o.recordFlags, RecordObject.RecordFlags.LocalTransform);
    }

    private static int Slot(int frame)
    {
        return frame % Defs.recordFrames;
    }

    private int OldestFrame()
    {
        return Mathf.Max(0, framesRecorded - Defs.recordFrames);
    }

    public void AddObject(Transform transform, RecordObject.RecordFlags recordFlags)
    {
        if (transform == null)
            return;

        RecordObject recordObject = new RecordObject();
        recordObject.transform = transform;
        recordObject.recordFlags = recordFlags;
        if (Has(recordFlags, RecordObject.RecordFlags.RecordSpriteRendererActive))
        {
            recordObject.spriteRenderer = transform.GetComponent<SpriteRenderer>();
            recordObject.spriteRendererActive = new bool[Defs.recordFrames];
        }
        if (RecordsActiveState(recordObject))
        {
            activeStates[recordObject] = new bool[Defs.recordFrames];
        }
        recordObjects.Add(recordObject);
    }

    /// <summary>
    /// A recordable sound played in the current frame; kept only while the game records.
    /// </summary>
    public void RecordAudioClip(AudioClip clip, float volume)
    {
        if (clip == null || game == null || !game.isRecordingSupported || Game.playbackModeActive)
            return;

        int slot = Slot(framesRecorded);
        if (frameClips[slot] == null)
            frameClips[slot] = new List<KeyValuePair<AudioClip, float>>();
        frameClips[slot].Add(new KeyValuePair<AudioClip, float>(clip, volume));
    }

    /// <summary>
    /// Writes the current frame: the game's clock, the frame's length and every object's state.
    /// </summary>
    public void Record(float time, float dt)
    {
        int slot = Slot(framesRecorded);
        frameTimes[slot] = time;
        frameDeltas[slot] = dt;

        foreach (RecordObject o in recordObjects)
        {
            if (o.transform == null)
                continue;

            bool local = IsLocal(o);
            if (RecordsPosition(o))
            {
                o.position[slot] = local ? o.transform.localPosition : o.transform.position;
                o.scale[slot] = o.transform.localScale;
            }
            if (RecordsRotation(o))
            {
                o.rotation[slot] = local ? o.transform.localRotation : o.transform.rotation;
            }
            if (RecordsActiveState(o))
            {
                activeStates[o][slot] = o.transform.gameObject.activeSelf;
            }
            if (o.spriteRendererActive != null && o.spriteRenderer != null)
            {
                o.spriteRendererActive[slot] = o.spriteRenderer.enabled;
            }
        }
    }

    /// <summary>
    /// Moves on to the next frame; once the buffers are full it overwrites the oldest one.
    /// </summary>
    public void RecordNextFrame()
    {
        framesRecorded++;
        List<KeyValuePair<AudioClip, float>> clips = frameClips[Slot(framesRecorded)];
        if (clips != null)
            clips.Clear();
    }

    /// <summary>
    /// Keeps the live state of every object (and the game's clock) and starts the playback at the
    /// oldest recorded frame.
    /// </summary>
    public void SaveObjects()
    {
        foreach (RecordObject o in recordObjects)
        {
            if (o.transform == null)
                continue;

            bool local = IsLocal(o);
            o.savedPosition = local ? o.transform.localPosition : o.transform.position;
            o.savedRotation = local ? o.transform.localRotation : o.transform.rotation;
            o.savedScale = o.transform.localScale;
            o.active = o.transform.gameObject.activeSelf;
            if (Has(o.recordFlags, RecordObject.RecordFlags.SavePhysics))
            {
                Rigidbody rigidbody = o.transform.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    o.savedPhysicsVelocity = rigidbody.velocity;
                    o.savedPhysicsAngularVelocity = rigidbody.angularVelocity;
                }
            }
        }
        if (game != null)
            savedTime = game.time;

        playFrame = OldestFrame();
        playClock = 0f;
    }

    /// <summary>
    /// Puts back what SaveObjects kept, for what each object's flags record.
    /// </summary>
    public void RestoreObjects()
    {
        foreach (RecordObject o in recordObjects)
        {
            if (o.transform == null)
                continue;

            if (RecordsActiveState(o))
            {
                o.transform.gameObject.SetActive(o.active);
            }
            Place(o, o.savedPosition, o.savedRotation, o.savedScale);
            if (Has(o.recordFlags, RecordObject.RecordFlags.SavePhysics))
            {
                Rigidbody rigidbody = o.transform.GetComponent<Rigidbody>();
                if (rigidbody != null)
                {
                    rigidbody.velocity = o.savedPhysicsVelocity;
                    rigidbody.angularVelocity = o.savedPhysicsAngularVelocity;
                }
            }
        }
        if (game != null)
            game.time = savedTime;
    }

    /// <summary>
    /// Sets what the object's flags record of its transform, as local or world values.
    /// </summary>
    private static void Place(RecordObject o, Vector3 position, Quaternion rotation, Vector3 scale)
    {
        bool local = IsLocal(o);
        if (RecordsPosition(o))
        {
            if (local)
                o.transform.localPosition = position;
            else
                o.transform.position = position;
            o.transform.localScale = scale;
        }
        if (RecordsRotation(o))
        {
            if (local)
                o.transform.localRotation = rotation;
            else
                o.transform.rotation = rotation;
        }
    }

    /// <summary>
    /// Shows a recorded frame: every object as it was then, the clock, and its sounds.
    /// </summary>
    private void PlayFrame(int frame)
    {
        int slot = Slot(frame);
        foreach (RecordObject o in recordObjects)
        {
            if (o.transform == null)
                continue;

            if (RecordsActiveState(o))
            {
                o.transform.gameObject.SetActive(activeStates[o][slot]);
            }
            Place(o, o.position[slot], o.rotation[slot], o.scale[slot]);
            if (o.spriteRendererActive != null && o.spriteRenderer != null)
            {
                o.spriteRenderer.enabled = o.spriteRendererActive[slot];
            }
        }
        if (game != null)
            game.time = frameTimes[slot];
        if (frameClips[slot] != null)
        {
            foreach (KeyValuePair<AudioClip, float> clip in frameClips[slot])
                AudioSource.PlayClipAtPoint(clip.Key, Vector3.zero, clip.Value);
        }
    }

    /// <summary>
    /// During playback, steps through the recorded frames at the pace they were recorded and
    /// starts over after the last one.
    /// </summary>
    private void Update()
    {
        if (!Game.playbackModeActive || framesRecorded == 0)
            return;

        playClock += Time.deltaTime;
        while (playClock >= frameDeltas[Slot(playFrame)])
        {
            playClock -= Mathf.Max(frameDeltas[Slot(playFrame)], 0.0001f);
            PlayFrame(playFrame);
            playFrame++;
            if (playFrame >= framesRecorded)
            {
                playFrame = OldestFrame();
                break;
            }
        }
    }
}
