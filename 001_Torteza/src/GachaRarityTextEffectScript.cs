/*
 * Plays the clips named in animationNames one after another on the attached legacy animation
 * component. PlayAnimation queues the first clip, and each OnEndAnimation call stops the clip that
 * just ended and queues the next one.
 */
using UnityEngine;

public class GachaRarityTextEffectScript : MonoBehaviour {
	public	string[]	animationNames;
			
			int			animationIndex;
			bool		isFirstUpdate = true;

	// Use this for initialization
	private void Start()
    {
	
	}
	
	// Update is called once per frame
	private void Update()
    {
	
	}

    public void PlayAnimation()
    {
        animationIndex = 0;

        if(animationNames != null)
        {
            animation.PlayQueued(animationNames[animationIndex]);
        }
    }

    public void OnEndAnimation()
    {
        ++animationIndex;

        if(animationIndex < animationNames.Length)
        {
            animation.Stop(animationNames[animationIndex - 1]);
            animation.PlayQueued(animationNames[animationIndex]);
        }
        else
        {
            // After the last name, the final clip is stopped and nothing more is queued. The index
            // stays past the end until PlayAnimation sets it back to zero.
            animation.Stop(animationNames[animationIndex - 1]);
        }
    }
}
