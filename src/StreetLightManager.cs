/*
 * Sets every street-light flare to full brightness at start. Once MakeBroken is called, it runs an
 * endless flicker: dim to the minimum, hold for half a second, rise back to the maximum, then
 * pause for a random time. A flag set inside the coroutine keeps later MakeBroken calls from
 * starting a second loop.
 */
using UnityEngine;
using System.Collections;

public class StreetLightManager : MonoBehaviour
{
    public float BrightnessMaxValue = 5f;
    public float BrightnessMinValue = 1f;

    public LensFlare[] StreetLights;

    bool mBrokenStarted = false;

    static StreetLightManager mInstance;
    public static StreetLightManager Instance { get { return mInstance; } }

    void Awake()
    {
        mInstance = this;
    }

    void Start()
    {
        SetBrightness(BrightnessMaxValue);
    }
    
    public void MakeBroken()
    {
        if (mBrokenStarted) return;

        StartCoroutine(LightCoroutine());
    }

    void SetBrightness(float value)
    {
        foreach (var light in StreetLights)
        {
            light.brightness = value;
        }
    }

    /// <summary>
    /// With the defaults 5 and 1, dimming at 5 per second takes about 0.8 s and rising at 4 per
    /// second about 1 s. The integer Range(3, 7) gives a pause of 3 to 6 whole seconds.
    /// </summary>
    IEnumerator LightCoroutine()
    {
        mBrokenStarted = true;

        float value = BrightnessMaxValue;
        SetBrightness(value);

        while (true)
        {
            while (value > BrightnessMinValue)
            {
                yield return null;
                value -= 5f * Time.deltaTime;
                SetBrightness(value);
            }

            value = BrightnessMinValue;
            SetBrightness(value);

            yield return new WaitForSeconds(0.5f);

            while (value < BrightnessMaxValue)
            {
                yield return null;
                value += 4f * Time.deltaTime;
                SetBrightness(value);
            }

            value = BrightnessMaxValue;
            SetBrightness(value);

            int wait = UnityEngine.Random.Range(3, 7);
            yield return new WaitForSeconds(wait);
        }
    }
}
