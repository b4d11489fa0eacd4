/*
 * Debug-only overlay that draws a smoothed frame rate in the bottom-right corner, plus skateboard
 * speed and height when a skateboard exists. It removes itself outside debug builds.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;
    Game game;

    void Start()
    {
        if (!GameEngineSingleton<GameEngineDebug>.Instance.isDebugBuild)
        {
            Destroy(this);
            return;
        }
        game = Global.global.game;
    }

    void Update()
    {
        // Moves 10% toward each new frame time, so 0.020 followed by a 0.030 frame gives 0.021.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        if (GameEngineSingleton<GameEngineDebug>.Instance.presentationMode)
        {
            return;
        }
        int w = Screen.width, h = Screen.height;

        GUIStyle style = new GUIStyle();

        Rect rect = new Rect(0, 0, w, h);
        style.alignment = TextAnchor.LowerRight;
        style.fontSize = h * 2 / 60;
        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);
        float fps = 1.0f / deltaTime;
        // Before any frame has run, deltaTime is 0 and 1/0 is infinity, which this cap turns into
        // 99.
        if (fps > 99)
        {
            fps = 99;
        }
        string text;
        if (game.skateboard != null)
        {
            text = string.Format("{0:0.} fps, {1:0.0} speed, {2:0.00} height", fps, game.skateboard.currentSpeed, game.skateboard.height);
        }
        else
        {
            text = string.Format("{0:0.} fps", fps);
        }
        GUI.Label(rect, text, style);
    }
}
