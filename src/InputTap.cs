/*
 * Records the time of every press on this object. While the game is playing, it also casts a ray
 * from the pointer into the car tap layer, clicks the car that was hit and plays the selection
 * effect with the click's result. GuiController reads LastTapTime to cut short the restart wait.
 */
using UnityEngine;

public class InputTap : MonoBehaviour
{
    static InputTap mInstance;
    public static InputTap Instance { get { return mInstance; } }

    public float LastTapTime
    {
        get;
        private set;
    }

    void Awake()
    {
        mInstance = this;
    }

    void OnPress(bool isDown)
    {
        if (!isDown)
        {
            return;
        }

        // Set before the state check, so presses made outside play still update the time.
        LastTapTime = Time.time;

        if (GameManager.Instance.GameState != GameManager.EnState.Playing)
        {
            return;
        }

        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        RaycastHit hit;
        // Casts up to 500 units against the car tap layer only, and expects the hit collider's
        // parent to hold the CarAI.
        if (Physics.Raycast(ray, out hit, 500, 1 << GameManager.CarTapLayerId))
        {
            var car = hit.collider.gameObject.transform.parent.GetComponent<CarAI>();
            if (null != car)
            {
                bool success = car.ClickCar();
                MiscRoar.Instance.PlaySelectCarEffect(car.transform, success);
            }
            else
            {
                Debug.Log("Something strange! Clicked object is not a car!");
            }
        }
    }
}
