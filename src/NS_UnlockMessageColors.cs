using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The colours cost 5 currency. A balance below 5 opens the pay wall. Otherwise 5 is taken, so 7
/// becomes 2, BOUGHT_COLOR is set to 1 and the pay wall is hidden.
/// </summary>
public class NS_UnlockMessageColors : MonoBehaviour
{
    #region Serialized Fields

    //The paywall
    [SerializeField]
    private GameObject paywall;

    //The number of flubs
    [SerializeField]
    private Text numFlubs;

    //Controller to switch displays
    [SerializeField]
    private ChangeDisplays changeDisplays;

    #endregion

    #region Unity Cycle

    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods are called the first time.
    /// </summary>
    void Start()
    {
        // Only the value 1 counts as bought, so the pay wall stays hidden on later loads. Any
        // other value leaves it as set up in the scene.
        if (PlayerPrefs.GetInt("BOUGHT_COLOR", 0) == 1)
        {
            paywall.SetActive(false);
        }
    }

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        // The balance is read again every frame, so it drops as soon as a purchase is made.
        numFlubs.text = string.Empty + PlayerPrefs.GetInt("NUM_FLUBS", 0);
    }

    #endregion

    #region Public Methods

    //Try to buy the colors
    public void TryPurchase()
    {
        //Check that you have enough flubbertons
        if (PlayerPrefs.GetInt("NUM_FLUBS", 0) < 5)
        {
            //Set up a pay wall
            changeDisplays.ChangeDisplay();
        }
        //Otherwise
        else
        {
            //Decerease the number of flubbertons
            PlayerPrefs.SetInt("NUM_FLUBS", PlayerPrefs.GetInt("NUM_FLUBS", 0) - 5);
            //Set that the user bought the message colors
            PlayerPrefs.SetInt("BOUGHT_COLOR", 1);
            //Hide the pay wall
            paywall.SetActive(false);
        }
    }

    #endregion
}
