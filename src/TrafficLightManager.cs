/*
 * Cycles two pairs of lights in opposition: way A goes and way B stops for 14 s, then the reverse
 * for 10 s, repeating. MakeBroken acts only on its first call: it ends the cycle, plays the break
 * sound once and breaks all four lights.
 */
using UnityEngine;
using System.Collections;

public class TrafficLightManager : MonoBehaviour
{
    public TrafficLight WayA_Light1;
    public TrafficLight WayA_Light2;
    public TrafficLight WayB_Light1;
    public TrafficLight WayB_Light2;

    static TrafficLightManager mInstance;
    public static TrafficLightManager Instance { get { return mInstance; } }

    bool mBroken;

    void Awake()
    {
        mInstance = this;
    }

    void Start()
    {
        StartCoroutine(ManagerCoroutine());
    }

    IEnumerator ManagerCoroutine()
    {
        while (true)
        {
            WayA_Light1.MakeGo();
            WayA_Light2.MakeGo();
            WayB_Light1.MakeStop();
            WayB_Light2.MakeStop();

            yield return new WaitForSeconds(14f);

            WayA_Light1.MakeStop();
            WayA_Light2.MakeStop();
            WayB_Light1.MakeGo();
            WayB_Light2.MakeGo();

            yield return new WaitForSeconds(10f);
        }
    }

    public void MakeBroken()
    {
        if (mBroken) return;
        mBroken = true;

        // Stopped before the lights are broken so the cycle cannot send them a new go or stop
        // afterward.
        StopAllCoroutines();

        MiscRoar.Instance.PlaySoundTrafficLightBroken();

        WayA_Light1.MakeBroken();
        WayA_Light2.MakeBroken();
        WayB_Light1.MakeBroken();
        WayB_Light2.MakeBroken();
    }
}
