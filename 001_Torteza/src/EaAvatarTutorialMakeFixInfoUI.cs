/*
 * Fills the sex and job labels with localized words from the avatar info; any sex other than male
 * shows the female word, and the job key uses the job's integer, for example job_name_3.
 */
using UnityEngine;
using Torteza;

public class EaAvatarTutorialMakeFixInfoUI : MonoBehaviour
{
	public UILabel sexLabel = null;
	public UILabel jobLabel = null;
	
	public void SetInfo( AvatarInfo info )
	{
		if( sexLabel != null ) {
			if( info.GetSex() == Torteza.ea.CharInfo.Sexs.Male ) {
				sexLabel.text = Torteza.Localize.GetWord( "sex_male" );
			}
			else {
				sexLabel.text = Torteza.Localize.GetWord( "sex_female" );
			}
		}

		if( jobLabel != null ) {
			string key = "job_name_" + (int)info.GetJob();
			jobLabel.text = Torteza.Localize.GetWord( key );
		}
	}
}
