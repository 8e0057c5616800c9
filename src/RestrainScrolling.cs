/*
 * Stops a scrollbar from moving past the laid-out messages: whenever its value changes, it is
 * raised to a minimum derived from the viewer's message y cursor.
 */
using UnityEngine;
using UnityEngine.UI;

public class RestrainScrolling : MonoBehaviour {

	public Scrollbar mainScrollBar;
	public GameObject Gviewer;
	MessageViewer _viewer;

	public void Start(){
		mainScrollBar.onValueChanged.AddListener ((float arg) => {
			ValueChangeCheck();
		});
		
		_viewer = Gviewer.GetComponent<MessageViewer>();
	}
	
	public void ValueChangeCheck(){
		float position = -1 * _viewer.getMessageY();
		float maxMessageHeightPx = 5000;
		
		// Example: a message y of -1000 gives ratio 0.2 and offset 0.27, so values below 0.73 are
		// raised to 0.73.
		float messageRatio = position / maxMessageHeightPx;
		float offsetRatio = (float)(messageRatio + .07);

		float newMinAmt = (1 - offsetRatio);
		if(mainScrollBar.value < newMinAmt){
			mainScrollBar.value = newMinAmt;
		}
	}

	public void SetValue(int i){
		mainScrollBar.value = i;
	}
}
