using UnityEngine;

public class LoadingScreen : MonoBehaviour {
	[SerializeField] private MessageDisplayController _Controller;

	/// <summary>
	/// Called once the first-launch choices are ready and when catch-up ends: the game begins and
	/// the menu takes the loading screen's place.
	/// </summary>
	public void StartGame() {
		_Controller.CatchUpConvo_BEGIN_GAME();
		_Controller.TransitionDisplays("LoadingScreen", "MainMenu");
	}
}
