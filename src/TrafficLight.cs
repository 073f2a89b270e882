/*
 * Drives one traffic light's three lens flares and a blocker object. MakeGo and MakeStop start
 * short coroutines that pass through yellow for 1.5 s. SetLightState lights only the flare for the
 * current state, and Broken turns all of them off. MakeBroken cancels any pending change,
 * deactivates the blocker and shows the break particles if they are assigned.
 */
using UnityEngine;
using System.Collections;

public class TrafficLight : MonoBehaviour
{
    public enum EnLight
    {
        Red,
        Yellow,
        Green,
        Broken
    }

    public LensFlare Red;
    public LensFlare Yellow;
    public LensFlare Green;
    public float LightOffBrightness = 0f;
    public float LightOnBrightness = 10f;
    public GameObject ParticlesForBroke;
    public GameObject Blocker;

    public EnLight Current = EnLight.Green;
    
    void Start()
    {
    }

    void SetLightState(EnLight light)
    {
        Current = light;

        switch (Current)
        {
            case EnLight.Red:
                Red.brightness = LightOnBrightness;
                Green.brightness = LightOffBrightness;
                Yellow.brightness = LightOffBrightness;
                break;
            case EnLight.Yellow:
                Red.brightness = LightOffBrightness;
                Green.brightness = LightOffBrightness;
                Yellow.brightness = LightOnBrightness;
                break;
            case EnLight.Green:
                Red.brightness = LightOffBrightness;
                Green.brightness = LightOnBrightness;
                Yellow.brightness = LightOffBrightness;
                break;
            case EnLight.Broken:
                Red.brightness = LightOffBrightness;
                Green.brightness = LightOffBrightness;
                Yellow.brightness = LightOffBrightness;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Earlier coroutines are not stopped here, so if two calls come within 1.5 s of each other,
    /// whichever coroutine finishes last sets the final light.
    /// </summary>
    public void MakeGo()
    {
        StartCoroutine(GoCoroutine());
    }

    public void MakeStop()
    {
        StartCoroutine(StopCoroutine());
    }

    /// <summary>
    /// Stopping coroutines first keeps a pending GoCoroutine or StopCoroutine from relighting a
    /// flare or toggling the blocker after the break.
    /// </summary>
    public void MakeBroken()
    {
        StopAllCoroutines();

        SetLightState(EnLight.Broken);
        Blocker.SetActive(false);

        if (null != ParticlesForBroke)
        {
            ParticlesForBroke.SetActive(true);
        }
    }

    /// <summary>
    /// The blocker keeps its state through yellow and is deactivated only as the light turns green.
    /// </summary>
    IEnumerator GoCoroutine()
    {
        SetLightState(EnLight.Yellow);
        yield return new WaitForSeconds(1.5f);

        Blocker.SetActive(false);
        SetLightState(EnLight.Green);
    }

    /// <summary>
    /// Unlike going, stopping activates the blocker at the start of yellow, 1.5 s before red.
    /// </summary>
    IEnumerator StopCoroutine()
    {
        SetLightState(EnLight.Yellow);
        Blocker.SetActive(true);

        yield return new WaitForSeconds(1.5f);

        SetLightState(EnLight.Red);
    }
}
