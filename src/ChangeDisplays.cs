using UnityEngine;

public class ChangeDisplays : MonoBehaviour {
	[SerializeField] private MessageDisplayController _Controller;
	// Names from the controller's Displays enum, set in the scene.
	[SerializeField] private string displayToLeave, displayToEnter;

	public void ChangeDisplay() {
		_Controller.TransitionDisplays(displayToLeave, displayToEnter);
	}
}
