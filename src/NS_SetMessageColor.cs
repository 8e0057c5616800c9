/*
 * Applies a chosen message color pair: highlights the clicked button, copies its preview colors
 * into the MessageViewer and saves them to PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class NS_SetMessageColor : MonoBehaviour
{
    public MessageViewer _Viewer;
    public GameObject[] buttons;

    public void setColor(GameObject caller)
    {
        // Turning off every button's RawImage before enabling the caller's leaves one highlight.
        foreach (GameObject button in buttons)
        {
            button.GetComponent<RawImage>().enabled = false;
        }
        caller.GetComponent<RawImage>().enabled = true;
        // Sent color comes from the caller's first child Image, received color from that child's
        // first child RawImage, so each button needs this hierarchy.
        Color sentColor = caller.transform.GetChild(0).GetComponent<Image>().color;
        Color recievedColor = caller.transform.GetChild(0).GetChild(0).GetComponent<RawImage>().color;
        _Viewer.messageSentColor = sentColor;
        _Viewer.messageRecievedColor = recievedColor;
        PlayerPrefs.SetFloat("MESSAGE_COLOR_SENT_R", sentColor.r);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_SENT_G", sentColor.g);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_SENT_B", sentColor.b);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_SENT_A", sentColor.a);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_RECEIVED_R", recievedColor.r);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_RECEIVED_G", recievedColor.g);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_RECEIVED_B", recievedColor.b);
        PlayerPrefs.SetFloat("MESSAGE_COLOR_RECEIVED_A", recievedColor.a);
    }
}
