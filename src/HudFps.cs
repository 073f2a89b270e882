/*
 * Shows a frame-rate label. Update sums per-frame rates adjusted by the time scale and, every
 * updateInterval seconds, writes their average and resets. Example: 30 frames at 1/60 s with time
 * scale 1 sum to 1800, which is shown as "60.00 FPS".
 */
using UnityEngine;

public class HudFps : MonoBehaviour
{
    public float updateInterval = 0.5f;

    float accum;
    int frames;
    float timeleft;
    UILabel mFpsText;

    void Start()
    {
        mFpsText = GetComponent<UILabel>();

        if (null == mFpsText)
        {
            Debug.Log("FPS counter needs GUI component!");
            enabled = false;
            return;
        }

        timeleft = updateInterval;
    }

    void Update()
    {
        timeleft -= Time.deltaTime;
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            float fps = accum / frames;
            mFpsText.text = string.Format("{0:F2} FPS", fps);
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
