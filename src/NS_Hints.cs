using UnityEngine;
using UnityEngine.UI;

public class NS_Hints : MonoBehaviour
{
    #region Serialized Fields

    //The suggestions
    [SerializeField]
    private GameObject HintsSuggestion;

    //The number of flubbertons
    [SerializeField]
    private Text numberOfFlubbertons;

    #endregion

    #region Unity Cycle

    /// <summary>
    /// Update is called once per frame
    /// </summary>
    void Update()
    {
        // The balance is read again every frame, so a change made by another screen shows at once.
        // With no saved value it shows 0.
        numberOfFlubbertons.text = string.Empty + PlayerPrefs.GetInt("NUM_FLUBS", 0);
    }

    #endregion

    #region Public methods

    /// <summary>
    /// UI function to hides the hint
    /// </summary>
    public void HideSuggestion()
    {
        HintsSuggestion.gameObject.SetActive(false);
    }

    #endregion
}
