/*
 * Numbers the buttons in array order on Start and reports any button's selection to one registered
 * callback as that index, so the first button gives 0 and the second gives 1; selections made
 * before SetSelectedCallback are dropped.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

public class EaAVatarTutorialButtonGroup : MonoBehaviour
{
	public EaSpriteButton[] buttons = null;
	private System.Action<int> callbackSelected = null;

	private void Start()
	{
		int number = 0;

		foreach( EaSpriteButton button in buttons ) {
			button.Number = number;
			button.SetCallbackSelected( OnSelectedButton );
			number++;
		}
	}

	private void Update()
	{
	}

	public void SetEnabledAt( int index, bool enable )
	{
		if( buttons != null && index < buttons.Length ) {
			buttons[index].SetEnabled( enable );
		}
	}

	public void SetSelectedCallback( System.Action<int> callback )
	{
		callbackSelected = callback;
	}

	public void OnSelectedButton( EaSpriteButton button )
	{
		if( callbackSelected != null ) {
			callbackSelected( button.Number );
		}
	}
}
