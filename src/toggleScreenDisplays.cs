using UnityEngine;

public class toggleScreenDisplays : MonoBehaviour {
	public GameObject A;
	public GameObject B;

	private void toggleDisplays() {
		// Each object flips its own active state, whatever its parent's.
		A.SetActive (!A.activeSelf);
		B.SetActive(!B.activeSelf);
	}
}
