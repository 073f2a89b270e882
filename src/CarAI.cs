/*
 * Drives one AI car each frame. It records its pose for a later rewind, averages recent brake
 * input to switch the stop lights, and holds full brake while the car is inactive or the game is
 * over. After a player click it applies a hard emergency stop; otherwise it raycasts ahead to
 * choose throttle and brake. ClickCar sets mUserStoppedTimer, which Update reads. SavePosRot fills
 * mHistory, RewindCoroutine replays it backwards, and ResetVehicle clears it. MoveToStartPoint can
 * rewind first, then teleports the car to its starting pose and resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarAI : MonoBehaviour {
	/// <summary>
	/// Caps how many counted stops ClickCar allows between resets; ResetVehicle sets mStopCount
	/// back to 0.
	/// </summary>
	private const int StopCountLimit = 3;
	private const long LastBrakeValuesCount = 10;
	private const float LightDefaultIntensity = 3;
	private const float LightHighIntensity = 9;
	public const float ContinueSavingPosRotAfterGameOverSeconds = 2;

	public Transform RayPoint;
	public Transform DailyCOM;
	public Transform EmergencyStopCOM;
	public GameObject StopLights;
	public Light LightLeft, LightRight;

	private EVP.VehicleController mVehicleController;
	private float mSpeedZeroTimer;
	private Vector3 mInitialPosition;
	private Quaternion mInitialRotation;
	private float mUserStoppedTimer;
	private float mInitialBrakeForce;
	/// <summary>
	/// Ring buffer of the last ten brakeInput samples, indexed by mCounter modulo its length; it
	/// starts zero-filled, so the first nine frames average in zeros.
	/// </summary>
	private readonly float[] mBrakeValues = new float[LastBrakeValuesCount];
	/// <summary>
	/// Frame counter that paces pose saving (every 4th frame) and steering decisions (every 2nd
	/// frame), and indexes the brake ring buffer.
	/// </summary>
	private long mCounter;
	private int mStopCount;

	private struct PosRot {
		public Vector3 Position;
		public Quaternion Rotation;
	}

	private List<PosRot> mHistory;
	private bool mRewinding;
	private float mLastGetReadyToGo, mLastFlashHeadLight;

	private void Awake () {
		mVehicleController = GetComponent<EVP.VehicleController>();
		Rigidbody = GetComponent<Rigidbody>();

		mHistory = new List<PosRot>(2048);
	}

	private void Start () {
		mSpeedZeroTimer = Time.time;
		mInitialPosition = transform.position;
		mInitialRotation = transform.rotation;
		// Kept so the emergency-stop multiplier is relative to the configured force and the normal
		// value can be restored.
		mInitialBrakeForce = mVehicleController.maxBrakeForce;
		mCounter = 0;

		SetLightIntensity(LightDefaultIntensity);
	}

	private void OnEnable () {
		SetLightIntensity(LightDefaultIntensity);
	}

	private void Update () {
		mCounter++;
		if (mCounter % 4 == 0) {
			SavePosRot();
		}

		Speed = Rigidbody.velocity.magnitude;

		if (null != StopLights) {
			// Stop lights come on when the average exceeds 0.25: three full-brake frames out of
			// ten (0.3) light them, two (0.2) do not.
			mBrakeValues[mCounter % LastBrakeValuesCount] = mVehicleController.brakeInput;
			float total = 0;
			for (long i = 0; i < LastBrakeValuesCount; i++) {
				total += mBrakeValues[i];
			}
			float avg = total / LastBrakeValuesCount;
			StopLights.SetActive(avg > 0.25f);
		}

		// Pose saving and stop lights above still run; everything below is skipped and the car
		// holds full brake.
		if (!IsCarActive || GameManager.Instance.GameState == GameManager.EnState.GameOver) {
			mVehicleController.brakeInput = 1;
			mVehicleController.throttleInput = 0;
			return;
		}

		// Comparing against 120 squared (14400) avoids a square root; a car more than 120 units
		// from the world origin is deactivated and hidden.
		if (transform.position.sqrMagnitude >= 120 * 120) {
			DeactivateCar();
			gameObject.SetActive(false);
			return;
		}

		// Emergency-stop window from ClickCar: brake force is multiplied by 2.2 and friction
		// raised to 3.7, so the car stops hard.
		if (mUserStoppedTimer > Time.time) {
			mVehicleController.maxBrakeForce = mInitialBrakeForce * 2.2f;
			mVehicleController.tireFriction = 3.7f;
			mVehicleController.brakeInput = 1;
			mVehicleController.throttleInput = 0;
			if (null != EmergencyStopCOM && mVehicleController.centerOfMass != EmergencyStopCOM) {
				// Rigidbody.centerOfMass is in local space, hence the conversion from the marker's
				// world position.
				Rigidbody.centerOfMass = transform.InverseTransformPoint(EmergencyStopCOM.position);
				mVehicleController.centerOfMass = EmergencyStopCOM;
			}

			// In the last second of the window the car flashes and honks; GetReadyToGo limits this
			// to once every 2 seconds.
			if (mUserStoppedTimer - Time.time <= 1f) {
				GetReadyToGo();
			}
			return;
		}

		mVehicleController.maxBrakeForce = mInitialBrakeForce;
		mVehicleController.tireFriction = 1f;
		if (null != DailyCOM && mVehicleController.centerOfMass != DailyCOM) {
			Rigidbody.centerOfMass = transform.InverseTransformPoint(DailyCOM.position);
			mVehicleController.centerOfMass = DailyCOM;
		}

		// Deciding every other frame means the inputs set here are held for two frames.
		CheckStuck();
		if (mCounter % 2 == 0) {
			DecideGoStop();
		}
	}

	/// <summary>
	/// Poses are recorded only when not rewinding and either playing or within 2 seconds after game
	/// over, so the moments around a crash are kept.
	/// </summary>
	private void SavePosRot () {
		bool saving = false;
		if (mRewinding) {
			return;
		}
		if (GameManager.Instance.GameState == GameManager.EnState.Playing) {
			saving = true;
		} else if (GameManager.Instance.GameState == GameManager.EnState.GameOver && GameManager.Instance.TimeAtLastGameOver + ContinueSavingPosRotAfterGameOverSeconds > Time.time) {
			saving = true;
		}

		if (saving) {
			PosRot record;
			record.Position = transform.position;
			record.Rotation = transform.rotation;
			mHistory.Add(record);
		}
	}

	public float Speed { get; private set; }
	public Rigidbody Rigidbody { get; private set; }
	public bool IsCarActive { get; private set; }

	/// <summary>
	/// Keeps only the yaw, lifts the body 1.1 units, stops all motion and clears the stop count and
	/// pose history.
	/// </summary>
	public void ResetVehicle () {
		Vector3 angles = transform.localEulerAngles;
		Rigidbody.MoveRotation(Quaternion.Euler(0.0f, angles.y, 0.0f));
		Rigidbody.MovePosition(Rigidbody.position + Vector3.up * 1.1f);
		Rigidbody.velocity = Vector3.zero;
		Rigidbody.angularVelocity = Vector3.zero;
		mStopCount = 0;

		mHistory.Clear();
	}

	public void ActivateCar () {
		IsCarActive = true;
		gameObject.SetActive(true);
		// Restarting the timer keeps CheckStuck from deactivating the car as soon as it is
		// activated.
		mSpeedZeroTimer = Time.time;
	}

	public void DeactivateCar () {
		IsCarActive = false;
	}

	public void MoveToStartPoint (bool rewind) {
		StartCoroutine(MoveToStartPointCoroutine(rewind));
	}

	/// <summary>
	/// Returns false once the stop limit is reached. A click during an active stop returns true
	/// without being counted. Otherwise the stop lasts 4/n seconds for the nth counted click: 4, 2,
	/// then about 1.33. The skid sound above speed 7 plays even when the click is not counted.
	/// </summary>
	public bool ClickCar () {
		if (mStopCount >= StopCountLimit) {
			return false;
		}

		if (Speed > 7f) {
			MiscRoar.Instance.PlaySoundCarSkid(transform.position);
		}

		if (mStopCount > 0 && Time.time < mUserStoppedTimer) {
			return true;
		}
		mStopCount++;
		mUserStoppedTimer = Time.time + 4f / mStopCount;
		return true;
	}

	private IEnumerator MoveToStartPointCoroutine (bool rewind) {
		if (rewind) {
			yield return StartCoroutine(RewindCoroutine());
			// Counted only after the rewind has finished, not when it starts.
			RoadManager.Instance.RewindCompletedCarCount++;
		}

		Rigidbody.angularVelocity = Vector3.zero;
		Rigidbody.velocity = Vector3.zero;
		transform.position = mInitialPosition;
		transform.rotation = mInitialRotation;
		// Motion is zeroed again after one physics step so the car starts from rest at its initial
		// pose.
		yield return new WaitForFixedUpdate();
		Rigidbody.angularVelocity = Vector3.zero;
		Rigidbody.velocity = Vector3.zero;
		ResetVehicle();
	}

	private void OnCollisionEnter (Collision collision) {
		if (collision.gameObject.layer == GameManager.CarLayerId && GameManager.Instance.GameState == GameManager.EnState.Playing) {
			GameManager.Instance.GameOver();
			MiscRoar.Instance.PlayCrashEffect(collision.contacts[0].point);
			// Impact strength is the closing speed along the contact normal times mass; for
			// example mass 1000 at 5 units/s gives 5000, which plays the crash sound.
			float scale = Vector3.Dot(collision.contacts[0].normal, collision.relativeVelocity) * Rigidbody.mass;
			if (scale > 4000f) {
				MiscRoar.Instance.PlaySoundCrash(collision.contacts[0].point);
			}
		}
	}

	private void GetReadyToGo () {
		if (mLastGetReadyToGo + 2f > Time.time) {
			return;
		}
		FlashHeadLight();
		mLastGetReadyToGo = Time.time;
	}

	/// <summary>
	/// At most one flash per 1.5 seconds and only while playing; the timestamp is set inside the
	/// coroutine.
	/// </summary>
	private void FlashHeadLight () {
		if (mLastFlashHeadLight + 1.5f > Time.time) {
			return;
		}
		if (GameManager.Instance.GameState == GameManager.EnState.Playing) {
			StartCoroutine(FlashHeadLightCoroutine());
		}
	}

	/// <summary>
	/// Two high-beam pulses with a horn each, about 0.6 seconds in total.
	/// </summary>
	private IEnumerator FlashHeadLightCoroutine () {
		mLastFlashHeadLight = Time.time;
		SetLightIntensity(LightHighIntensity);
		MiscRoar.Instance.PlaySoundHorn(transform.position);
		yield return new WaitForSeconds(0.2f);
		SetLightIntensity(LightDefaultIntensity);
		yield return new WaitForSeconds(0.2f);
		SetLightIntensity(LightHighIntensity);
		MiscRoar.Instance.PlaySoundHorn(transform.position);
		yield return new WaitForSeconds(0.2f);
		SetLightIntensity(LightDefaultIntensity);
	}

	private void SetLightIntensity (float intensity) {
		if (null != LightLeft) {
			LightLeft.intensity = intensity;
		}
		if (null != LightRight) {
			LightRight.intensity = intensity;
		}
	}

	/// <summary>
	/// A car slower than 0.1 for over a second and tilted more than 40 degrees from upright, such
	/// as one lying on its side, is deactivated; any movement restarts the timer.
	/// </summary>
	private void CheckStuck () {
		if (Speed < 0.1f) {
			if (Time.time - mSpeedZeroTimer > 1f) {
				if (Math.Abs(Vector3.Angle(transform.up, Vector3.up)) > 40f) {
					DeactivateCar();
				}
			}
		} else {
			mSpeedZeroTimer = Time.time;
		}
	}

	/// <summary>
	/// Defaults to full throttle and only eases off for obstacles. Hits on the check layer are
	/// ignored. Closer than 5 units means full brake. Otherwise it uses time to contact, distance
	/// divided by speed: under 1 second gives full brake, 1 to 2 seconds half brake, and both cut
	/// the throttle. For example, 12 units at 8 units/s is 1.5 seconds, which gives half brake.
	/// </summary>
	private void DecideGoStop () {
		mVehicleController.brakeInput = 0;
		mVehicleController.throttleInput = 1;
		RaycastHit hitInfo;
		Vector3 direction = RayPoint.forward;
		// Flattening the direction keeps the ray horizontal when the car pitches.
		direction.y = 0;
		if (Physics.Raycast(RayPoint.position, direction, out hitInfo)) {
			if (hitInfo.collider.gameObject.layer == GameManager.CarCheckLayerId) {
				return;
			}

			float distance = Vector3.Distance(RayPoint.position, hitInfo.point);
			bool needCheck = false;
			if (distance < 5) {
				mVehicleController.throttleInput = 0;
				mVehicleController.brakeInput = 1;
				needCheck = true;
			} else {
				if (Speed > 0.1f) {
					float delay = distance / Speed;
					if (delay < 2) {
						mVehicleController.throttleInput = 0;
					}
					if (delay < 1f) {
						mVehicleController.brakeInput = 1;
					} else if (delay < 2f) {
						mVehicleController.brakeInput = 0.5f;
					}
					if (delay < 2) {
						needCheck = true;
					}
				}
			}

			if (needCheck) {
				if (hitInfo.collider.gameObject.layer == GameManager.CarTapLayerId) {
					float angle = Vector3.Angle(hitInfo.collider.gameObject.transform.forward, transform.forward);
					angle = Mathf.Abs(angle);
					// Near 90 degrees the other car is crossing ahead, so this car keeps going;
					// near 0 or 180 it shares the lane and braking stays.
					if (angle > 30f && angle < 150f) {
						mVehicleController.brakeInput = 0;
						mVehicleController.throttleInput = 1;
					}
				}
			}
		}
	}

	/// <summary>
	/// Replays saved poses newest to oldest, one per frame; since poses were saved every fourth
	/// frame, playback runs about four times faster. The body is kinematic and the controller is
	/// off meanwhile.
	/// </summary>
	private IEnumerator RewindCoroutine () {
		mRewinding = true;
		bool oldValue = Rigidbody.isKinematic;
		// The body is made kinematic and the vehicle controller switched off so that neither
		// physics nor the controller fights the poses written each frame.
		Rigidbody.isKinematic = true;
		mVehicleController.enabled = false;

		for (int i = mHistory.Count - 1; i >= 0; i--) {
			transform.position = mHistory[i].Position;
			transform.rotation = mHistory[i].Rotation;
			yield return null;

			// If play resumes mid-rewind, the saved physics state is restored and the rest of the
			// history is skipped.
			if (GameManager.Instance.GameState == GameManager.EnState.Playing) {
				Rigidbody.isKinematic = oldValue;
				mVehicleController.enabled = true;
				mRewinding = false;
				yield break;
			}
		}

		Rigidbody.isKinematic = oldValue;
		mVehicleController.enabled = true;
		mRewinding = false;
	}
}
