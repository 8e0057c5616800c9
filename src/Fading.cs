using UnityEngine;
using UnityEngine.UI;

public class Fading : MonoBehaviour {
	[SerializeField] private Image fadeOverlay;
	// Alpha per second: a full fade takes 0.4 s, the controller's transition delay.
	[SerializeField] private float fadeSpeed = 2.5f;
	private float fadeDirection = -1;

	/// <summary>
	/// false fades the screen to black, true reveals it again.
	/// </summary>
	public void BeginFade(bool reveal) {
		fadeDirection = reveal ? -1 : 1;
	}

	void Update() {
		Color color = fadeOverlay.color;
		color.a = Mathf.Clamp01(color.a + fadeDirection * fadeSpeed * Time.deltaTime);
		fadeOverlay.color = color;
	}
}
