/*
 * Flips the active state of FpsCounter each time OnDoubleClick is called.
 */
using UnityEngine;

public class FpsHiddenButton : MonoBehaviour {
	public GameObject FpsCounter;

	private void OnDoubleClick () {
		FpsCounter.SetActive(!FpsCounter.activeSelf);
	}
}
