/*
 * Recycles a fixed pool of CarAI objects found in the scene at start. A looping coroutine moves
 * idle cars to random spawn points, two per round, and GetSpawnIndex avoids recently used points
 * and points with a car below or ahead. The class also counts how many active cars must finish a
 * rewind after MoveCarsToStart; GuiController polls this through IsRewindCompletedForAllCars.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RoadManager : MonoBehaviour
{
    public Transform[] SpawnPoints;

    /// <summary>
    /// Reset to 0 by MoveCarsToStart and compared with RewindMustBeCompletedCarCount; nothing in
    /// this class increments it.
    /// </summary>
    public int RewindCompletedCarCount
    {
        get;
        set;
    }

    int RewindMustBeCompletedCarCount
    {
        get;
        set;
    }

    /// <summary>
    /// True only when the counts are equal; with no active cars both are 0, so it is true at once.
    /// </summary>
    public bool IsRewindCompletedForAllCars
    {
        get { return RewindMustBeCompletedCarCount == RewindCompletedCarCount; }
    }

    List<CarAI> mCars;
    /// <summary>
    /// Grows by one entry per GetSpawnIndex call; only its last three entries are read.
    /// </summary>
    List<int> mUsedSpawnIndexList;

    static RoadManager mInstance;
    public static RoadManager Instance { get { return mInstance; } }

    void Awake()
    {
        mInstance = this;
    }

    void Start()
    {
        var cars = FindObjectsOfType<CarAI>();
        mCars = new List<CarAI>(cars);

        mUsedSpawnIndexList = new List<int>();

        StartCoroutine(SpawnerCoroutine());
    }

    /// <summary>
    /// Each round spawns two cars and then waits up to 2 s. The state is sampled before spawning,
    /// so a round that began in Initial or GameOver ends its wait on the first frame the game is
    /// Playing, and the next cars come immediately.
    /// </summary>
    IEnumerator SpawnerCoroutine()
    {
        while (true)
        {
            var oldGameState = GameManager.Instance.GameState;

            yield return StartCoroutine(SpawnOneCar());
            yield return StartCoroutine(SpawnOneCar());

            float seconds = 0f;
            while (seconds < 2f)
            {
                seconds += Time.deltaTime;

                yield return null;

                if (GameManager.Instance.GameState == GameManager.EnState.Playing)
                {
                    // It means restart game
                    if (oldGameState == GameManager.EnState.Initial || oldGameState == GameManager.EnState.GameOver)
                    {
                        break; // Break waiting instantly for kicking cars
                    }
                }
            }
        }
    }

    /// <summary>
    /// Velocities are zeroed before the move and again after one physics step, so motion carried
    /// through the move is cleared before ResetVehicle and ActivateCar. When no idle car is found,
    /// this spawn is skipped.
    /// </summary>
    IEnumerator SpawnOneCar()
    {
        var car = GetIdleCar();
        if (null != car)
        {
            var index = GetSpawnIndex();
            var point = SpawnPoints[index];

            car.Rigidbody.angularVelocity = Vector3.zero;
            car.Rigidbody.velocity = Vector3.zero;
            car.transform.position = point.position;
            car.transform.rotation = point.rotation;
            yield return new WaitForFixedUpdate();

            car.Rigidbody.angularVelocity = Vector3.zero;
            car.Rigidbody.velocity = Vector3.zero;
            car.ResetVehicle();
            car.ActivateCar();
        }
    }

    /// <summary>
    /// Makes at most five random picks and returns null if each lands on an active car, so a spawn
    /// can be skipped even while other cars are idle.
    /// </summary>
    CarAI GetIdleCar()
    {
        if (mCars.Count > 0)
        {
            for (int i = 0; i < 5; ++i)
            {
                int index = UnityEngine.Random.Range(0, mCars.Count);
                var car = mCars[index];
                if (false == car.IsCarActive)
                {
                    return car;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Makes up to 50 random draws. A draw is rejected if it matches one of the last three used
    /// indices, or if the car layer is hit by a 20-unit downward ray from 10 units above the point
    /// or by a 15-unit forward ray from 1 unit up. If every draw is rejected, the last index drawn
    /// is still returned and recorded. Example: with [2, 5, 1] as the last entries, a draw of 5 is
    /// rejected and a draw of 3 goes on to the ray tests.
    /// </summary>
    int GetSpawnIndex()
    {
        int index = 0;
        for (int i = 0; i < 50; ++i)
        {
            index = UnityEngine.Random.Range(0, SpawnPoints.Length);

            if (mUsedSpawnIndexList.Count > 0)
            {
                if (index == mUsedSpawnIndexList[mUsedSpawnIndexList.Count - 1])
                {
                    continue; // last spawn index is rejected
                }
            }

            if (mUsedSpawnIndexList.Count > 1)
            {
                if (index == mUsedSpawnIndexList[mUsedSpawnIndexList.Count - 2])
                {
                    continue; // last-1 spawn index is rejected
                }
            }

            if (mUsedSpawnIndexList.Count > 2)
            {
                if (index == mUsedSpawnIndexList[mUsedSpawnIndexList.Count - 3])
                {
                    continue; // last-2 spawn index is rejected
                }
            }

            var point = SpawnPoints[index];

            // Check for a car in the spawn point
            if (Physics.Raycast(point.position + new Vector3(0, 10, 0), -point.up, 20f, 1 << GameManager.CarLayerId))
            {
                continue;
            }

            // Check for a car in front view
            if (Physics.Raycast(point.position + new Vector3(0, 1, 0), point.forward, 15f, 1 << GameManager.CarLayerId))
            {
                continue;
            }

            break;
        }

        mUsedSpawnIndexList.Add(index);

        return index;
    }

    /// <summary>
    /// Active cars are counted after MoveToStartPoint, so the expected total reflects their state
    /// after that call; inactive cars still get the call but are not waited for.
    /// </summary>
    public void MoveCarsToStart(bool rewind)
    {
        // kilitlenmeyi önlemek icin
        RewindCompletedCarCount = 0;
        RewindMustBeCompletedCarCount = 0;

        foreach (var car in mCars)
        {
            car.MoveToStartPoint(rewind);

            if (car.gameObject.activeSelf)
            {
                RewindMustBeCompletedCarCount += 1;

            }
        }
    }
}
