/*
 * PromptReview shows the rating request panel held in the serialized field.
 */
using UnityEngine;

public class RateUs : MonoBehaviour {
	[SerializeField] private GameObject ratingRequest;

	public void PromptReview() {
		ratingRequest.SetActive(true);
	}
}
