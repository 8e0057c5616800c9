using UnityEngine;

public class toggleScreenDisplays : MonoBehaviour {
	public GameObject A;
	public GameObject B;

	private void toggleDisplays() {
		// Each object flips by activeInHierarchy, so one hidden only by an inactive parent gets
		// set active.
		A.SetActive (!A.activeInHierarchy);
		B.SetActive(!B.activeInHierarchy);
	}
}
