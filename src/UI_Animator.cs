/*
 * Cycles an Image through the sprites array at a fixed interval while enabled, restarting from the
 * first sprite on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Animator : MonoBehaviour {
	public Sprite[] images;
	int _imageIndex;
	private Image display;

	[SerializeField]
	private float speed = .07f;

	void OnEnable () {
		_imageIndex = 0;

		display = GetComponent<Image>();
		// speed is read only here, so changing it applies from the next enable.
		InvokeRepeating("SwapImage", 0 ,speed);
	}

	void SwapImage() {
		GetComponent<Image>().sprite = images[_imageIndex];
		_imageIndex++;
		if(_imageIndex >= images.Length) {
			_imageIndex = 0;
		}
	}

	void OnDisable() {
		CancelInvoke();
	}
}
