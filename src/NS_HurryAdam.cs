using UnityEngine;
using UnityEngine.UI;

public class NS_HurryAdam : MonoBehaviour
{
    #region Serialized Fields

    //The number of flubbertons
    [SerializeField]
    private Text yourNumFlubs;

    //Controller for message interface
    [SerializeField]
    private MessageDisplayController _controller;

    //Controller to switch displays
    [SerializeField]
    private ChangeDisplays changeDisplays;

    #endregion

    #region Unity Cycle

    void Update()
    {
        // The balance is read every frame, so a spend made by UseAFlubberton shows without any
        // refresh call.
        yourNumFlubs.text = string.Empty + PlayerPrefs.GetInt("NUM_FLUBS", 0);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The panel is hidden before the balance check. With zero currency, only the pay wall from
    /// ChangeDisplay is shown. Otherwise one is spent, so 3 becomes 2, then the wait ends.
    /// </summary>
    public void UseAFlubberton()
    {
        //Get the number of flubbertons
        int numFlubs = PlayerPrefs.GetInt("NUM_FLUBS", 0);
        //Hide the GUI
        this.transform.parent.gameObject.SetActive(false);

        //Check if you have any flubbertons
        if (numFlubs > 0)
        {
            //Decerease the number of flubbertons
            PlayerPrefs.SetInt("NUM_FLUBS", --numFlubs);
            //Finish the wait time for the NPC to send a message
            _controller.EndNPCWaitTime(false);
        }
        //Otherwise
        else
        {
            //Set up a pay wall
            changeDisplays.ChangeDisplay();
        }
    }


    /// <summary>
    /// This passes true where the currency path passes false, so EndNPCWaitTime can tell the ad
    /// route apart.
    /// </summary>
    public void PlayAnAd()
    {
        //Hide the GUI
        this.transform.parent.gameObject.SetActive(false);
        //Finish the wait time for the NPC to send a message
        _controller.EndNPCWaitTime(true);
    }

    /// <summary>
    /// Button to wait for Adam
    /// </summary>
    public void WaitForAdam()
    {
        //Hide the GUI 
        this.transform.parent.gameObject.SetActive(false);
    }

    #endregion
}
