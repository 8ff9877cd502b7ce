/*
 * Shows a smoothed frame time and frame rate as an on-screen label, only in the editor and debug
 * builds.
 */
using UnityEngine;

public class FPSOutput : MonoBehaviour
{
    float deltaTime = 0.0f;

    void Update()

    {
        // Moves one tenth of the way toward each new frame time, e.g. 0.016 with a 0.026 s frame
        // becomes 0.017, steadying the readout.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;

    }

    void OnGUI()
    {
        if (!Application.isEditor && !Debug.isDebugBuild)
            return;
        int width = Screen.width, height = Screen.height;

        GUIStyle style = new GUIStyle();



        Rect rect = new Rect(0, 0, width, height * 2 / 100);

        style.alignment = TextAnchor.UpperLeft;

        // Font and label height are 2% of screen height in integer math, e.g. 1080 gives 21.
        style.fontSize = height * 2 / 100;

        style.normal.textColor = new Color(0.0f, 0.0f, 0.5f, 1.0f);

        float msec = deltaTime * 1000.0f;

        float fps = 1.0f / deltaTime;

        string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);

        GUI.Label(rect, text, style);

    }
}
