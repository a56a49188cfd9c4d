/*
 * Shows a sprite-drawn number with a percent sprite moved to the number's right edge, repositioned
 * on every SetNumber and once on the first Update.
 */
using UnityEngine;

public class EaAvatarGachaParamNumber : MonoBehaviour 
{
    public EaNGUISpriteNumber spriteNumber = null;
    public UISprite percentSprite = null;

    private bool isFirstUpdate = true;

    public void SetNumber(long number)
    {
        spriteNumber.SetNumber(number, true);

        this.UpdatePercentPosition();
    }

	void Update()
    {
        // Runs the positioning on the first frame only; after that the percent sprite moves only
        // through SetNumber.
        if (isFirstUpdate)
        {
            this.UpdatePercentPosition();
            isFirstUpdate = false;
        }
	}

    private void UpdatePercentPosition()
    {
        float numberRightX = this.spriteNumber.GetNumberRightX();
        Vector3 pos = percentSprite.transform.localPosition;
        pos.x = numberRightX;
        percentSprite.gameObject.transform.localPosition = pos;
    }
}
