/*
 * Passes the label of its child Text to the controller on the object named GUI_Display when
 * ProcessChoice runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class reportPlayerResponse : MonoBehaviour {
	private MessageDisplayController _MessageController;

	public void ProcessChoice() {
		// The controller is looked up again on every call, not cached.
		_MessageController = (MessageDisplayController) GameObject.Find ("GUI_Display").GetComponent("MessageDisplayController");

		Text textObject = transform.FindChild("Text").GetComponent<Text>();
		_MessageController.playerResponseSelected (textObject.text);
	}
}
