/*
 * Switches the home screen between the main menu and the user menu by toggling the menu layer, the
 * model manager and the background objects, and by moving the background vertically. Both
 * transitions finish at once: PlayToUserMenu calls OnEndToUserMenu and PlayToMainMenu calls
 * OnEndToMainMenu, and each of those runs the stored callback once and then clears it. Start
 * records the background's original y so the main menu can restore it, and SetUserMenu routes the
 * user menu's close action back to PlayToMainMenu.
 */
using UnityEngine;
using System;

public class NativeHomeBgController : MonoBehaviour {
	public enum Mode {
		MainMenu,
		UserMenu,
	}
	
	private const float BG_USER_MENU_POSITION_Y = 480f;

	public GameObject mainMenuLayerObj;
	public NativeHomeModelManager modelManager;
	public GameObject bgObj;
	public GameObject bgUserMenuObj;
	
	private NativeHomeMainUI mainUI;
	private NativeHomeUserMenuUI userMenuUI;
	private float baseBgPosY = 0f;
	private Mode mode = Mode.MainMenu;
	private System.Action callbackChangedMode;

	private void Start ()
	{
		// 変数設定
		this.baseBgPosY = this.bgObj.transform.localPosition.y;
		this.mainUI = NativeHomeMainUI.GetInstance();

		if (this.bgUserMenuObj != null) {
			this.bgUserMenuObj.SetActive (false);
		}
	}
	
	/// <summary>
	/// Sets the user menu.
	/// </summary>
	/// <param name="menu">Menu.</param>
	public void SetUserMenu (NativeHomeUserMenuUI menu)
	{
		this.userMenuUI = menu;
		// Closing the user menu returns to the main menu with no callback.
		this.userMenuUI.SetCallbackClose(OnClickBackToMainMenu);
	}
	
	/// <summary>
	/// Play to the user menu.
	/// </summary>
	/// <param name="_callback">Callback.</param>
	public void PlayToUserMenu (System.Action _callback = null)
	{
		// Stores a persistent flag the first time the user menu opens; after that it is left as it
		// is.
		if (!Torteza.GameSetting.GetLocalFlag("native-home-opened-user-menu")) {
			Torteza.GameSetting.SetLocalFlag("native-home-opened-user-menu", true);
		}
		
		this.callbackChangedMode = _callback;
		if (this.mainMenuLayerObj != null) {
			this.mainMenuLayerObj.SetActive (false);
		}
		if (this.modelManager != null) {
			// Only the model UI is disabled here; OnEndToUserMenu then deactivates the whole model
			// manager.
			this.modelManager.SetEnabledUI (false);
		}
		
		// Moves the background to y = 480 plus ScreenDiffHeight, keeping its x and z.
		this.bgObj.transform.localPosition = new Vector3 (this.bgObj.transform.localPosition.x, BG_USER_MENU_POSITION_Y + EaNGUIIphone5PositionScript.ScreenDiffHeight, this.bgObj.transform.localPosition.z);
		OnEndToUserMenu ();
	}
	
	/// <summary>
	/// Plaies to main menu.
	/// </summary>
	public void PlayToMainMenu (System.Action _callback)
	{
		this.callbackChangedMode = _callback;
		
		if (this.modelManager != null) {
			// Reactivates the model manager that OnEndToUserMenu deactivated, before
			// OnEndToMainMenu re-enables its UI.
			this.modelManager.SetActive (true);
		}
		
		if (this.bgUserMenuObj != null) {
			this.bgUserMenuObj.SetActive (false);
		}
		
		this.bgObj.transform.localPosition = new Vector3 (this.bgObj.transform.localPosition.x, this.baseBgPosY, this.bgObj.transform.localPosition.z);	
		OnEndToMainMenu ();	
	}
	
	/// <summary>
	/// Raises the end to main menu event.
	/// </summary>
	private void OnEndToMainMenu ()
	{
		this.mode = Mode.MainMenu;
		
		if (this.mainMenuLayerObj != null) {
			this.mainMenuLayerObj.SetActive (true);
		}
		if (this.modelManager != null) {
			this.modelManager.SetEnabledUI (true);
		}
		
		// The callback is cleared after it runs, so each transition fires it at most once.
		if (this.callbackChangedMode != null) {
			this.callbackChangedMode();
			this.callbackChangedMode = null;
		}
		
		
	}

	/// <summary>
	/// Raises the end to user menu event.
	/// </summary>
	private void OnEndToUserMenu ()
	{
		if (this.userMenuUI != null) {
			this.userMenuUI.Open();
		}

		if (this.bgUserMenuObj != null) {
			this.bgUserMenuObj.SetActive (true);
		}
		
		if (this.modelManager != null) {
			this.modelManager.SetActive (false);
		}
		
		this.mode = Mode.UserMenu;
		if (this.callbackChangedMode != null) {
			this.callbackChangedMode();
			this.callbackChangedMode = null;
		}
	}

	/// <summary>
	/// Raises the back to main menu event.
	/// </summary>
	public void OnClickBackToMainMenu ()
	{
		PlayToMainMenu (null);
	}
	
	private void Update ()
	{
	}
}
