using UnityEngine;
using UnityEngine.UI;


public class MessageDisplayViewer : MonoBehaviour {
	static int CHARS_PER_RESPONSE_LINE = 25;
	static int LINES_OF_BUFFER = 2;
	static int MESSAGE_PADDING = 10;
	int MESSAGE_DISP_Y = -MESSAGE_PADDING;

	void Start() {
		Dialoguer.Initialize();
	}

	void Update() {
	}

	public void displayConversationText(Image msgDisp, string text) {
		Text textObject = msgDisp.transform.FindChild("Text").GetComponent<Text> ();
		textObject.text = text;

		// Integer division: 60 chars gives 2 + 60/25 = 4 lines and a height of 20 + 15*4 = 80.
		int lines = LINES_OF_BUFFER + text.Length / CHARS_PER_RESPONSE_LINE;
		msgDisp.rectTransform.sizeDelta = new Vector2 (msgDisp.rectTransform.rect.width, 20 + 15 * lines);
		msgDisp.rectTransform.localPosition = new Vector2 (msgDisp.rectTransform.localPosition.x, MESSAGE_DISP_Y);

		// MESSAGE_DISP_Y belongs to this viewer, so each viewer, and each load of the scene, stacks
		// its bubbles from the top.
		MESSAGE_DISP_Y -= (int) (msgDisp.rectTransform.rect.height + MESSAGE_PADDING);
	}

	public void displayNPCTyping(int secondsToType){
	}
}
