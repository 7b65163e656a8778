/*
 * Shows a frame-rate label to admin sessions. Update keeps an exponentially smoothed frame time
 * for the instant figure. It also keeps a sum of per-frame rates that is averaged every three
 * seconds, and OnGUI draws both figures.
 */
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    float accum = 0f; // FPS accumulated over the interval
    int frames = 0; // Frames drawn over the interval
    float timeleft; // Left time for current interval
    float fps_ave = 0f;

    private float updateInterval = 3f;

    // Use this for initialization
    void Start()
    {
        timeleft = updateInterval;
    }

    // Update is called once per frame
    void Update()
    {
        // Moves the smoothed frame time 10% toward this frame's time; for example, 0.020 s
        // followed by a 0.030 s frame gives 0.021 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

        timeleft -= Time.deltaTime;
        // Sums per-frame rates scaled by timeScale, so the average is the mean of these rates, not
        // the frame count divided by elapsed time.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            fps_ave =  accum / frames;
            timeleft = updateInterval;
            accum = 0f;
            frames = 0;
        }
    }

    void OnGUI()
    {

        if (SESSION.isAdmin)
        {
            int w = Screen.width, h = Screen.height;

            GUIStyle style = new GUIStyle();

            Rect rect = new Rect(Screen.width / 2 + 60, 0, w, h * 2 / 100);
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = h * 2 / 75;
            style.normal.textColor = new Color(1f, 1f, 1f, 1.0f);
            float msec = deltaTime * 1000.0f;
            float fps = 1.0f / deltaTime;
            string text = string.Format("{0:0.}({1:F2}) FPS", fps, fps_ave);
            GUI.Label(rect, text, style);
        }

    }
}
