/*
 * Trigger volume that adds one point whenever a car-layer collider enters it during play.
 */
using UnityEngine;

public class CarCheck : MonoBehaviour {
	private void Start () {
	}

	private void OnTriggerEnter (Collider coll) {
		if (coll.gameObject.layer == GameManager.CarLayerId && GameManager.Instance.GameState == GameManager.EnState.Playing) {
			GameManager.Instance.IncreaseScore();
		}
	}
}
