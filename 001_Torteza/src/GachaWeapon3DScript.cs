/*
 * Slides a row of weapon joints along x as a carousel. Each weapon's centered position lies 100
 * units further along from -500, and the current weapon index is derived from the row's x. Every
 * position change goes through SetPositionX, which clamps the row to its ends, saves the previous
 * x for BackPositionX and recomputes the index. MovePositionX applies manual moves;
 * MoveAutoWeaponPosition starts an eased glide that Update advances once per frame and that ends
 * by invoking callbackEndAutoMoveWeapon. OnEndCutInAnimation drives the cut-in sequence, with its
 * name argument choosing whether to continue, finish or stop.
 */
using System;
using UnityEngine;

public class GachaWeapon3DScript : MonoBehaviour
{
	private const int DEFAULT_WEAPON_MAX = 11;
	private const float DEFAULT_POSITION_X = -500f;
	private const float BLANK_POSITION_X = 100f;
	
	private const string ANIME_NAME_CUT_IN_FIRST = "gacha_weapon_cut_in_first";
	private const string ANIME_NAME_CUT_IN_LAST  = "gacha_weapon_cut_in_last";

	private int weaponMax = DEFAULT_WEAPON_MAX;

	public System.Action callbackEndAutoMoveWeapon;
	
	private float positionX;
	private float oldPositionX;
	private int weaponIndex;
	
	private bool isAutoCenter;
	private int autoMoveFrame;
	/// <summary>
	/// These are per-frame fractions of the start-to-end distance. They sum to 1.0, so the 15 steps
	/// cover the whole distance, most of it in the first frames.
	/// </summary>
	private static float[] autoCenterMoveRate = new float[]{0.4f,0.2f,0.1f,0.05f,0.05f,0.04f,0.03f,0.03f,0.02f,0.02f,0.02f,0.01f,0.01f,0.01f,0.01f};	
	private float autoStartPositionX;
	private float autoEndPositionX;
	private float autoAngle;
	private bool isEnabledAutoRotate = false;
	
	private bool isPlayingAnimation;
	private bool isManualMove = false;
	private GameObject[] weaponAttachGameObj = new GameObject[DEFAULT_WEAPON_MAX];
	
	
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		// Looks up direct children joint01 to joint11, and each must exist. The array always holds
		// eleven slots whatever weaponMax is.
		for (int i=1; i<= DEFAULT_WEAPON_MAX; ++i) {
			string joinName = string.Format ("joint{0:D2}",i);
			var jointObj = this.transform.Find (joinName).gameObject;
			weaponAttachGameObj [i - 1] = jointObj;
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update ()
	{
		if (isAutoCenter) {
			UpdateAutoCenterPosition ();
		}
		if (isEnabledAutoRotate) {
			UpdateAutoRoation();	
		}
	}
	
	/// <summary>
	/// Plaies the cut in animation.
	/// </summary>
	public void PlayCutInAnimation ()
	{
		// Stops any other clip and tilts every joint 30° about z. isPlayingAnimation stays true
		// until an "end" event arrives.
		this.animation.Play (ANIME_NAME_CUT_IN_FIRST, PlayMode.StopAll);
		
		for (int i  = 0 ; i < weaponMax ; ++i ) {
			var obj = weaponAttachGameObj[i];
			if ( obj !=  null ) {
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,30));
			}
		}
		isPlayingAnimation = true;
	}
	
	/// <summary>
	/// Determines whether this instance is playing cut in animation.
	/// </summary>
	/// <returns><c>true</c> if this instance is playing cut in animation; otherwise, <c>false</c>.</returns>
	public bool IsPlayingCutInAnimation ()
	{
		return isPlayingAnimation;
	}
	
	/// <summary>
	/// Raises the end cut in animation event.
	/// </summary>
	/// <param name="name">Name.</param>
	public void OnEndCutInAnimation (string name)
	{
		// Called with event names. For "firstN", nothing happens until N reaches weaponMax; then
		// the last clip plays. With weaponMax 5, "first3" does nothing and "first5" plays it. A
		// "first" with a non-numeric suffix also plays the last clip, and an "end" name stops the
		// animation.
		if (name.StartsWith ("first")) {
			
			var numStr = name.Replace ("first", string.Empty);
			int currentNum;
			if (int.TryParse (numStr, out currentNum)) {
				if (currentNum >= weaponMax) {
					this.animation.Play (ANIME_NAME_CUT_IN_LAST, PlayMode.StopAll);
				}
			} else {
				this.animation.Play (ANIME_NAME_CUT_IN_LAST, PlayMode.StopAll);
			}
			
		} else if (name.StartsWith ("end")) {
			this.animation.Stop ();
			isPlayingAnimation = false;
		}
	}
	
	public void StartMoveManual ()
	{
		isManualMove = true;
	}
	
	public void EndMoveManual ()
	{
		isManualMove = false;
	}
	
	public void PlayWeaponAutoRotation()
	{
		isEnabledAutoRotate = true;
	
	}
	
	public void SetWeaponMax (int max)
	{
		// Resets the index to 0 without moving the row.
		weaponIndex = 0;
		weaponMax = max;
	}
	
	public int GetWeaponMax ()
	{
		return weaponMax;
	}
	
	public void MovePositionAtIndex (int index)
	{
		// For index 3 this gives -500+300=-200. oldPositionX is then set to the same value, so a
		// later BackPositionX returns here.
		float posX = DEFAULT_POSITION_X + BLANK_POSITION_X * index;
		SetPositionX(posX);
		oldPositionX = positionX;
	}
	
	/// <summary>
	/// Sets the position x.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	private void SetPositionX (float x , bool backUpX = true)
	{
		// The row may overshoot either end by about 30 units: with 11 weapons, x stays between
		// -530 and about 530.
		const float MINIMUM_POSITION_X = DEFAULT_POSITION_X - 30f;
		float MAXIMUM_POSITION_X = GetWeaponMaxPositionX();
		
		if (x > MAXIMUM_POSITION_X) {
			x = MAXIMUM_POSITION_X;
		} else if (x < MINIMUM_POSITION_X) {
			x = MINIMUM_POSITION_X;
		}
		
		// BackPositionX passes false, so restoring a position does not overwrite the saved point.
		if (backUpX) {
			oldPositionX = positionX;
		}
		positionX = x;
        Vector3 newPosition = this.transform.localPosition;
        newPosition.x = positionX;
        this.transform.localPosition = newPosition;
		
		UpdateWeaponIndexForPosition ();
	}
	
	/// <summary>
	/// Moves the position x.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	public void MovePositionX (float x)
	{
		float posX = positionX + x;
		SetPositionX (posX);
	}
	
	/// <summary>
	/// Backs the position x.
	/// </summary>
	public void BackPositionX ()
	{
		SetPositionX (oldPositionX, false);
	}
	
	/// <summary>
	/// Moves the auto weapon position.
	/// </summary>
	public void MoveAutoWeaponPosition (int _weaponIndex = -1)
	{
		// auto move
		if (_weaponIndex >= 0 && _weaponIndex < weaponMax) {
			weaponIndex = _weaponIndex;
		}
		isAutoCenter = true;
		autoStartPositionX = positionX;
		autoEndPositionX = GetCurrentWeaponBasePositionX();
		autoMoveFrame = 0;
	}
	
	public int GetCurrentIndex ()
	{
		return weaponIndex;
	}
	
	public float GetCurrentWeaponRelativePositionX ()
	{
		float baseX = GetCurrentWeaponBasePositionX ();
		return this.transform.localPosition.x - baseX;
	}
	
	/// <summary>
	/// Updates the auto center position.
	/// </summary>
	private void UpdateAutoCenterPosition ()
	{
		// Each step adds a fixed fraction of the original distance; for example, going from -230
		// to -200, the first frame adds 12. After the 15th step, the next frame snaps exactly to
		// the target, clears the flag and fires the callback.
		if (autoMoveFrame < autoCenterMoveRate.Length) {
			
			float diff = autoEndPositionX - autoStartPositionX;
			diff *= autoCenterMoveRate [autoMoveFrame];
			SetPositionX (positionX + diff);
			
			autoMoveFrame++;
		} else {
			// end
			autoMoveFrame = 0;
			SetPositionX (autoEndPositionX);
			isAutoCenter = false;
			if (callbackEndAutoMoveWeapon != null) {
				callbackEndAutoMoveWeapon ();
			}
		}
	}
	
	/// <summary>
	/// Updates the index of the weapon for position.
	/// </summary>
	private void UpdateWeaponIndexForPosition ()
	{
		// The current weapon's window is wider and its neighbours' near edges are narrower, so x
		// must move further before the index changes. From index 2 (base -300), x must pass -235
		// to become 3. All eleven slots are scanned and the first match wins; if nothing matches,
		// the index is 0.
		int oldIndex = weaponIndex;
		weaponIndex = 0;
		for (int i = 0; i < DEFAULT_WEAPON_MAX; i++) {
			float min;
			float max;
			float basePosX = DEFAULT_POSITION_X + BLANK_POSITION_X * i;
			if (i == oldIndex - 1) {
				min = basePosX - 50f;
				max = basePosX + 35f;
			} else if (i == oldIndex) {
				min = basePosX - 165f;
				max = basePosX + 65f;
			} else if (i == oldIndex + 1) {
				min = basePosX - 35f;
				max = basePosX + 50f;
			} else {
				min = basePosX - 50f;
				max = basePosX + 50f;
			}
			if (positionX >= min && positionX <= max) {
				weaponIndex = i;
				break;
			}
		}
	}
	
	/// <summary>
	/// Gets the base position x of the current weapon.
	/// </summary>
	/// <returns>The current weapon base position x.</returns>
	private float GetCurrentWeaponBasePositionX ()
	{
		float basePosX = DEFAULT_POSITION_X + BLANK_POSITION_X * weaponIndex;
		return basePosX;
	}
	
	private float GetWeaponMaxPositionX ()
	{
		// The upper clamp is about 30 units past the base position of the last weapon.
		float maxX = DEFAULT_POSITION_X + BLANK_POSITION_X * (weaponMax - 1) + 30.000002f;
		return maxX;
	}

	/// <summary>
	/// Each frame rebuilds every joint's rotation as a 30° z tilt plus a y spin of autoAngle, which
	/// grows one degree per frame. Only PlayWeaponAutoRotation sets the flag, and nothing in this
	/// class clears it.
	/// </summary>
	private void UpdateAutoRoation ()
	{
		
		for (int i = 0 ; i < DEFAULT_WEAPON_MAX ; i++) {
			var obj = weaponAttachGameObj[i];
			
			if ( obj !=  null ) {
				obj.transform.localRotation = Quaternion.identity;
				obj.transform.localRotation = Quaternion.Euler(new Vector3(0,0,30));
				obj.transform.Rotate(0, autoAngle, 0);
			}
		}
		autoAngle += 1;
	}
}
