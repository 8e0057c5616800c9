using UnityEngine;

public class init : MonoBehaviour {

	// Use this for initialization
	void Awake () {
		// Initializing in Awake prepares Dialoguer before the on-screen button can start dialogue
		// 0.
		Dialoguer.Initialize ();
	}
	
	void Start () {
		
	}


	// Update is called once per frame
	void Update () {
	
	}

	void OnGUI() {
		if (GUI.Button (new Rect (10, 10, 100, 100), "Start Dialogger")) {
			Dialoguer.StartDialogue(0);
		}
	}

	void DialogueCallback() {
		enabled = true;
	}
}
