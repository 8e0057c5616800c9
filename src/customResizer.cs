using UnityEngine;
using UnityEngine.UI;

public class customResizer : MonoBehaviour {
	public Text myText;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Runs every frame. The computed height is twenty times myText's rect height.
		Rect rec = GetComponent<RectTransform>().rect;
		rec.Set(GetComponent<RectTransform>().rect.x, GetComponent<RectTransform>().rect.y, GetComponent<RectTransform>().rect.width, myText.rectTransform.rect.height * 20);
		GetComponent<RectTransform>().sizeDelta = new Vector2(rec.width, rec.height);
	}
}
