using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UI_AnimatorFromFolder : MonoBehaviour {

	public List<Sprite> images;
	int _imageIndex;
	private Image display;

	void Start () {
		// Loads everything under the Resources folder "Cover animation/". Only Sprite objects are
		// appended to the list, then ordered by the number in their names.
		Object[] imgs = Resources.LoadAll ("Cover animation/");
		for(int i = 0; i < imgs.Length; i++) {
			if(imgs[i].GetType ().ToString ().Equals ("UnityEngine.Sprite")){
				Debug.Log (imgs[i].ToString ());
				images.Add ((Sprite) imgs[i]);
			}
		}

		SortSpritesNumeric();
	}

	void SortSpritesNumeric() {
		images.Sort((a, b) => NumberIn(a.name).CompareTo(NumberIn(b.name)));
	}

	static int NumberIn(string name) {
		int number = 0;
		foreach (char c in name) {
			if (char.IsDigit(c)) {
				number = number * 10 + (c - '0');
			}
		}
		return number;
	}
	
	void OnEnable () {
		_imageIndex = 0;

		display = GetComponent<Image>();
		// Frames advance every 0.09 seconds, and each enable restarts at the first frame. images
		// must hold at least one sprite when SwapImage runs.
		InvokeRepeating("SwapImage", 0, .09f);
	}
	
	void SwapImage() {
		GetComponent<Image>().sprite = images[_imageIndex];
		_imageIndex++;
		if(_imageIndex >= images.Count) {
			_imageIndex = 0;
		}
	}
	
	void OnDisable() {
		CancelInvoke();
	}
}
