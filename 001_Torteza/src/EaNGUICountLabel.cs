using UnityEngine;

/// <summary>
/// 件数バッジ.
/// A count badge of the home HUD: hidden at 0, otherwise the count (99 at most: the badge has
/// two digits).
/// </summary>
public class EaNGUICountLabel : MonoBehaviour
{
	private const int COUNT_MAX = 99;

	public UILabel countLabel;

	public void SetCount(int count)
	{
		if (count <= 0)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);
		if (countLabel != null)
		{
			countLabel.text = Mathf.Min(count, COUNT_MAX).ToString();
		}
	}
}
