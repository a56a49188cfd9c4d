/*
 * Shows the player count with "人" appended, and hides this object when the count is zero or less.
 */
using UnityEngine;


public class EaMatchBattleQuestInfoUI : MonoBehaviour
{
	public UILabel label;

	public void SetPlayerCount(int count)
	{
		if (count > 0) {
			gameObject.SetActive(true);
			if (this.label != null) {
				this.label.text = count + "人";
			}
		} else {
			gameObject.SetActive(false);
		}
	}
}
