/*
 * Scans this object's Text for a word containing ".com", enables the Button when one is found, and
 * opens that word as a URL when OpenWebLink runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class NS_LinkManager : MonoBehaviour
{
    string webLink = string.Empty;

    // Use this for initialization
    void Start ()
    {
        string haystack = this.gameObject.transform.GetComponent<Text>().text;	
        Debug.Log(haystack + ": Text");
        // Split(null) splits on whitespace; with several matches the last one wins.
        string[] possibleURL = haystack.Split(null);
        foreach (string s in possibleURL)
        {
            if (s.Contains(".com"))
            {
                this.gameObject.transform.GetComponent<Button>().enabled = true;
                webLink = s;
                Debug.Log("Weblink: " + s);
            }
        }
	}

    public void OpenWebLink()
    {
        if (!webLink.Contains("http"))
            webLink = "http://" + webLink;

        Application.OpenURL(webLink);
    }
}
