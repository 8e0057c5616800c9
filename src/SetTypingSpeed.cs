/*
 * Loads the saved typing speed into the controller on Start, 0.075 if none is saved, and saves the
 * slider's value whenever UpdateTypingSpeed runs.
 */
using UnityEngine;
using System.Globalization;
using UnityEngine.UI;

public class SetTypingSpeed : MonoBehaviour {
	private Slider slider;
	[SerializeField] private MessageDisplayController _Controller;

	// Use this for initialization
	void Start () {
		slider = GetComponent<Slider> ();
		_Controller.typingSpeed = float.Parse(PlayerPrefs.GetString("TypingSpeed", "0.075"), CultureInfo.InvariantCulture);
	}

	public void UpdateTypingSpeed() {
		_Controller.typingSpeed = slider.value;

		// Invariant culture here and in Start keeps the decimal separator the same in every
		// locale.
		PlayerPrefs.SetString("TypingSpeed", slider.value.ToString(CultureInfo.InvariantCulture));	//TypingSpeed
	}
}
