/*
 * Drives the gacha result screen. It parses a JSON payload into display data for each weapon, then
 * copies the weapon the animation controller has centered into labels, sprites, indicator dots and
 * arrows. SetInfo must run before the intro animation ends, because OnEndAnimation,
 * CreateWeaponPointUIObjects and UpdateUiInfo index uiInfo.weapon directly. SetAnimationController
 * routes the controller's end-of-intro and end-of-auto-move callbacks back here, and Start routes
 * the swipe script's press, drag and release callbacks. Update polls the controller every frame
 * and refreshes the panel only when the centered index changes; arrow presses and swipe releases
 * end in an auto-move whose completion replays the rarity text effect.
 */
using System;
using UnityEngine;

public class GachaUIScript : MonoBehaviour
{
	/// <summary>
	/// Spacing in local units between neighbouring indicator dots; CreateWeaponPointUIObjects uses
	/// it to center the row of dots on zero.
	/// </summary>
	private const float UI_POINT_LENGTH = 32f;

	/// <summary>
	/// Invoked by OnClickResetAnimation, and only once all animations have finished; when it is
	/// null the click does nothing.
	/// </summary>
	public System.Action callbackResetAnimation;

	/// <summary>
	/// Parsed copy of the payload; any key missing from the JSON falls back to the default passed
	/// to its getter.
	/// </summary>
	private class UiInfo
	{
		private const string KEY_WEAPON_INFOS = "weaponInfos";
		
		public class Weapon
		{
			public int type;
			public int rarity;
			public int attribute;
			public string name;
			public bool isNew;
			public int baseAtk;
			public int baseDef;
			public int bonusPercent;
			public string skill = string.Empty;
			/// <summary>
			/// Reads one weapon entry; skill stays empty unless the entry contains a skill key.
			/// </summary>
			public Weapon(JSONObjectWrapper wrap)
			{
				type = wrap.GetInt("weaponType", 0);
				rarity = wrap.GetInt("weaponRarity", 0);
				attribute = wrap.GetInt("weaponAttribute", 0);
				name = wrap.GetUnicodeString("weaponName", string.Empty);
				isNew = wrap.GetBool("isNew", false);
				baseAtk = wrap.GetInt("baseAtk", 0);
				baseDef = wrap.GetInt("baseDef", 0);
				bonusPercent = wrap.GetInt("bonusPercent", 0);
				
				if (wrap.ContainsKey("skill")) {
					skill = wrap.GetUnicodeString("skill", string.Empty);
				}
			}
		}
		
		public int doorType;
		public int particleType;
		public string endUrl;
		public Weapon[] weapon;
		
		public UiInfo (JSONObjectWrapper jsonWrap)
		{
			this.Parse(jsonWrap);
		}
		
		private void Parse (JSONObjectWrapper jsonWrap)
		{
			// Door and particle types default to 1, the same value the public getters return
			// before SetInfo has run.
			doorType = jsonWrap.GetInt("doorType", 1);
			particleType = jsonWrap.GetInt("particleType", 1);
			
			endUrl = jsonWrap.GetUrlEncodeString("endUrl", string.Empty);
			
			// When the weaponInfos key is absent, weapon is left null.
			var jsonWeaponWrap = jsonWrap.GetJsonWrapper(KEY_WEAPON_INFOS);
			if ( jsonWeaponWrap != null ) {
				var weaponKeys = jsonWeaponWrap.GetKeys();
				// Entries are stored in the order GetKeys yields them, and that position is the
				// index used by the carousel, the dots and the rarity lookups.
				weapon = new Weapon[weaponKeys.Count];
				int idx = 0;
				foreach (string key in weaponKeys) {
					var weaponWrap = jsonWeaponWrap.GetJsonWrapper(key);
					var tmpWeapon = new Weapon(weaponWrap);
					weapon[idx] = tmpWeapon;
					idx++;
				}
			}
		}	
	}

	public GameObject startButtonGameObj;
	public Animation startButtonAnim;
	
	public GameObject resetButtonGameObj;
	public GameObject infoGameObj;
	
	public GachaSwipeScript swipeScript;
	public GameObject pointRootGameObj;
	public GameObject arrowLeftGameObj;
	public GameObject arrowRightGameObj;
	
	public GachaRarityTextEffectScript[] rarityAnimEffects;
	public UILabel nameLabel;
	public UISprite attributeSprite;
	public UISprite newSprite;
	public UISprite typeSprite;
	public GachaParamNumberScript paramNumberScript;
	
	public GachaRarityStarScript rarityStarScript;

	public GameObject bonusObj;
	public UISprite bonusNumberSprite;
	
	public UILabel skillLabel;
	
	private GachaAnimationController animCtrl;
	private bool isResetAnimation;
	private UISprite[] pointSprites;
	
	private UiInfo uiInfo;
	
	private int currentIndex = -1;
	private int pressStartIndex = -1;
	/// <summary>
	/// Sets the info.
	/// </summary>
	/// <param name="jsonWrap">Json wrapper.</param>
	public void SetInfo (JSONObjectWrapper jsonWrap)
	{
		// Replaces any earlier data; the start button is shown and its intro clip queued only
		// while the button is inactive, so calling again while it is visible does not restart it.
		uiInfo = new UiInfo(jsonWrap);
		
		if ( !startButtonGameObj.activeSelf ) {
			startButtonGameObj.SetActive(true);
			startButtonAnim.PlayQueued("gacha_gui_start");
		}
	}

	/// <summary>
	/// Returns the highest rarity across all weapons and never less than 1; for example, rarities
	/// 3, 7 and 5 give 7.
	/// </summary>
	public int GetTopRarity ()
	{
		if ( uiInfo == null ) {
			return 1;
		}
		
		int rarity = 1;
		for (int i = 0 ; i <uiInfo.weapon.Length ; i++) {
			if ( rarity < uiInfo.weapon[i].rarity ) {
				rarity = uiInfo.weapon[i].rarity;
			}
		}
		return rarity;
	}

	public int GetDoorType ()
	{
		if ( uiInfo == null ) {
			return 1;
		}
		return uiInfo.doorType;
	}
	
	public int GetParticleType ()
	{
		if ( uiInfo == null ) {
			return 1;
		}
		return uiInfo.particleType;
	}
	
	/// <summary>
	/// Sets the animation controller.
	/// </summary>
	/// <param name="_controller">Controller.</param>
	public void SetAnimationController (GachaAnimationController _controller)
	{
		// Plain assignment replaces any callbacks already set on the controller, so only this
		// script is notified.
		animCtrl = _controller;
		if (animCtrl != null) {
			animCtrl.callbackEndAnimation = OnEndAnimation;
			animCtrl.callbackEndAutoMoveWeapon = OnEndAutoMoveWeapon;
		}
	}
	
	public void Delete ()
	{
		Destroy (this.gameObject);
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start ()
	{
		if (swipeScript != null) {
			swipeScript.callbackOnDrag = OnSwipeWeapon;
			swipeScript.callbackOnPress = OnPressWeapon;
			swipeScript.callbackOnRelease = OnReleaseWeapon;
		}
		
		if (infoGameObj != null) {
			// The info panel stays hidden until OnEndAnimation reveals it.
			infoGameObj.SetActive (false);
		}
	}
	
	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update ()
	{
		UpdateSelectedWeapon ();
	}

	// Private
	// ====================================================

	/// <summary>
	/// Updates the UI when the selected weapon changes.
	/// </summary>
	private void UpdateSelectedWeapon ()
	{
		// Does nothing while the intro animations run. Because currentIndex starts at -1, the
		// first frame after they finish always calls UpdateUiInfo.
		if (animCtrl == null || !animCtrl.IsEndAnimationAll ()) {
			return;
		}
		int index = animCtrl.GetCurrentWeaponIndex ();
		if (currentIndex != index) {
			currentIndex = index;
			UpdateUiInfo ();
		}
	}

	/// <summary>
	/// press start button event
	/// </summary>
	private void OnPressStartButton ()
	{
		PlayPopAnimation ();
		CntlAudio.GetInstance().PlaySeBasicOn();
	}
	
	public void OnClickEndButton ()
	{
		// With an empty endUrl the click is ignored and no sound plays.
		if (!string.IsNullOrEmpty(this.uiInfo.endUrl)) {
			CntlAudio.GetInstance().PlaySeBasicOn();
			var com = new Gui.AppCommand(this.uiInfo.endUrl);
			com.Execute();
		}
	}

	/// <summary>
	/// Raises the Press move left weapon event.
	/// </summary>
	public void OnPressMoveLeftWeapon ()
	{
		// Uses the index last seen by UpdateSelectedWeapon. The rarity text is hidden now and
		// replayed by OnEndAutoMoveWeapon once the move completes.
		if ( currentIndex > 0 ) {
			CntlAudio.GetInstance().PlaySeBasicOn();
			StopRarityTextAnimation();
			animCtrl.MoveAutoWeaponPositionAtIndex (currentIndex - 1);
		}
	}

	/// <summary>
	/// Raises the Press move right weapon event.
	/// </summary>
	public void OnPressMoveRightWeapon ()
	{
		// With 5 weapons, a right press moves only from indices 0 to 3.
		if ( currentIndex < animCtrl.GetWeaponMax() - 1) {
			CntlAudio.GetInstance().PlaySeBasicOn();
			StopRarityTextAnimation();
			animCtrl.MoveAutoWeaponPositionAtIndex (currentIndex + 1);
		}
	}
	
	/// <summary>
	/// Plaies the pop animation.
	/// </summary>
	private void PlayPopAnimation ()
	{
		// Starts only when the controller reports its production is set up. The start button is
		// hidden only in that case, so an early press leaves it visible to be pressed again.
		if (animCtrl != null && animCtrl.IsSetupedProduction ()) {
			animCtrl.PlayAnimationAll ();
			if (startButtonGameObj != null) {
				startButtonGameObj.SetActive (false);
			}
		}
	}
	
	/// <summary>
	/// Raises the Press restart button event.
	/// </summary>
	private void OnClickRestartButton ()
	{
		PlayPopAnimation ();
	}
	
	/// <summary>
	/// Raises the Press reset animation event.
	/// </summary>
	private void OnClickResetAnimation ()
	{
		// Ignored until every animation has finished.
		if (!animCtrl.IsEndAnimationAll ()) {
			return;
		}
		if (callbackResetAnimation != null) {
			callbackResetAnimation ();
		}
	}
	
	/// <summary>
	/// Raises the end animation event.
	/// </summary>
	private void OnEndAnimation ()
	{
		// Snaps to the first weapon, builds the dots, reveals the panel and plays weapon 0's
		// rarity effect. This assumes at least one weapon was parsed.
		animCtrl.SetWeaponPositionAtIndex (0);
		CreateWeaponPointUIObjects ();
		infoGameObj.SetActive (true);
		
		int rarity = uiInfo.weapon[0].rarity;
		PlayRarityTextAnimation (rarity);
	}

	/// <summary>
	/// Raises the swipe weapon event.
	/// </summary>
	/// <param name="delta">Delta.</param>
	private void OnSwipeWeapon (Vector2 delta)
	{
		// Each drag delta is divided by 3, clamped to ±10 and negated. For example, delta.x 45
		// gives 15, which is clamped to 10, so the call is MoveWeaponPosition(-10).
		if (animCtrl != null && animCtrl.IsEndAnimationAll ()) {
			float x = delta.x;
			x /= 3f;
			x = Mathf.Min (x, 10f);
			x = Mathf.Max (x, -10f);
			animCtrl.MoveWeaponPosition (-x);
		}
	}
	
	/// <summary>
	/// Raises the press weapon event.
	/// </summary>
	private void OnPressWeapon ()
	{
		if (animCtrl != null && animCtrl.IsEndAnimationAll ()) {
			// Remembers the weapon centered at press time, so OnReleaseWeapon can tell a drag that
			// already reached another weapon from a short flick.
			pressStartIndex = animCtrl.GetCurrentWeaponIndex ();
			StopRarityTextAnimation();
			animCtrl.StartMoveManualWeapon();
		}
	}
	
	/// <summary>
	/// Raises the release weapon event.
	/// </summary>
	private void OnReleaseWeapon (Vector2 delta)
	{
		if (animCtrl != null && animCtrl.IsEndAnimationAll ()) {
			animCtrl.BackWeaponPositionX ();
			
			// This local hides the field of the same name; only UpdateSelectedWeapon changes the
			// field.
			int currentIndex = animCtrl.GetCurrentWeaponIndex ();
			float diffX = Mathf.Abs (animCtrl.GetCurrentWeaponRelativePositionX ());
			int weaponMax = animCtrl.GetWeaponMax();
			float flickX = Screen.width / 30f;
			int diffIndex = Mathf.Abs (pressStartIndex - currentIndex);
			// When the drag did not change the index, a fast release counts as a flick. A delta.x
			// beyond Screen.width/30 (32 px on a 960-wide screen) steps one weapon: negative goes
			// to the next, positive to the previous, and neither steps past the ends.
			if (diffIndex == 0) {
				if (delta.x < -flickX && currentIndex < weaponMax - 1) {
					currentIndex++;
				} else if (delta.x > flickX && currentIndex > 0) {
					currentIndex--;
				}
			}
			// Auto-moves even when the index did not change, so a partial drag settles back onto
			// the centered weapon.
			animCtrl.MoveAutoWeaponPositionAtIndex (currentIndex);
			animCtrl.EndMoveManualWeapon();
		}
	}

	/// <summary>
	/// Raises the end auto move weapon event.
	/// </summary>
	private void OnEndAutoMoveWeapon ()
	{
		// Reads the index from the controller rather than currentIndex, which Update may not have
		// refreshed yet.
		int currentIndex = animCtrl.GetCurrentWeaponIndex ();
		int rarity = uiInfo.weapon[currentIndex].rarity;
		StopRarityTextAnimation ();
		PlayRarityTextAnimation (rarity);
	}
	
	/// <summary>
	/// Creates the weapon point UI objects.
	/// </summary>
	private void CreateWeaponPointUIObjects ()
	{
		if (pointRootGameObj == null) {
			return;
		}
		// The dot count comes from the controller, but each dot reads uiInfo.weapon[i], so the two
		// counts must agree.
		int weaponMax = animCtrl.GetWeaponMax();
		pointSprites = new UISprite[weaponMax];
		float startPosX = 0f;
		int half = weaponMax / 2;
		// Four dots: half is 2, the start is -64+16=-48, giving -48, -16, 16, 48. Five dots: the
		// start is -64, giving -64, -32, 0, 32, 64.
		if (weaponMax % 2 == 0) {
			// 偶数
			startPosX = UI_POINT_LENGTH * half * -1f + UI_POINT_LENGTH / 2f;
		} else {
			startPosX = UI_POINT_LENGTH * half * -1f;
		}
		
		// The prefab is loaded once; each dot is a new instance parented under pointRootGameObj,
		// with its scale reset to one.
		UnityEngine.Object loadObj = Resources.Load ("prefabs/gacha/GachaSwipePoint");
		for (int i = 0; i < weaponMax; i++) {
			// 位置計算
			float posX = startPosX + UI_POINT_LENGTH * i;
			GameObject obj = Instantiate(loadObj) as GameObject;
			obj.transform.parent = pointRootGameObj.transform;
			obj.transform.localScale = Vector3.one;
			obj.transform.localPosition = new Vector3 (posX, 0f, 0f);
			pointSprites [i] = obj.GetComponent<UISprite> ();
			
			int rarity = uiInfo.weapon[i].rarity;
			//レア度が偶数の場合は1引いた数が表示データ
			if ( rarity%2==0 && rarity <= 9 ){
				rarity--;
			}
			pointSprites [i].spriteName = "flick_icon_" + rarity;
		}
	}
	
	/// <summary>
	/// Update the UI Infomation
	/// </summary>
	private void UpdateUiInfo ()
	{
		int weaponAmount = animCtrl.GetWeaponMax();
		
		// Skips any index outside the carousel, including the initial -1.
		if (currentIndex < 0 || currentIndex >= weaponAmount) {
			return;
		}
		
		var weapon = uiInfo.weapon[currentIndex];
		
		
		// name
		nameLabel.text = weapon.name;
		// type
		typeSprite.spriteName = "wtype_" + weapon.type;
		// attribute
		attributeSprite.spriteName = "elm_" + weapon.attribute;
		// paramater
		paramNumberScript.SetParam (weapon.baseAtk, weapon.baseDef);
		// rarity
		rarityStarScript.currentRarity = weapon.rarity;
		// newSprite
		newSprite.gameObject.SetActive (weapon.isNew);
		// skill
		skillLabel.text = weapon.skill;
		
		// The bonus badge appears only for a positive percentage, and its sprite name is built
		// from that number.
		if ( weapon.bonusPercent > 0 ) {
			this.bonusObj.SetActive(true);
			bonusNumberSprite.spriteName = "sp_bonus_" + weapon.bonusPercent;
		} else {
			//bonus
			this.bonusObj.SetActive(false);
		}
		
		//point
		for (int i = 0 ; i < this.pointSprites.Length ; i++) {
			var sprite = this.pointSprites[i];
			if ( i == this.currentIndex ) {
				sprite.transform.localScale = Vector3.one;
			} else {
				sprite.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			}
		}
		
		//arrow
		if ( weaponAmount <= 1) {
			arrowLeftGameObj.SetActive(false);
			arrowRightGameObj.SetActive(false);
		} else {
			if ( currentIndex == 0) {
				arrowLeftGameObj.SetActive(false);
			} else {
				arrowLeftGameObj.SetActive(true);
			}
			if ( currentIndex < weaponAmount - 1 ) {
				arrowRightGameObj.SetActive(true);
			} else {
				arrowRightGameObj.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Plaies the rarity text animation.
	/// </summary>
	/// <param name="rarity">Rarity.</param>
	private void PlayRarityTextAnimation (int rarity)
	{
		int effIndex = -1;
		// Rarities 3 to 10 map in pairs to effect slots: 3/4→0, 5/6→1, 7/8→2, 9/10→3. Other
		// rarities play nothing. For example, 8 becomes 7, and (7-3)/2 = 2.
		if ( rarity >= 3 && rarity <= 10 ) {
			//レア度が偶数の場合は1引いた数が演出データ
			if (rarity%2==0) {
				rarity--;
			}
			effIndex = (rarity - 3) / 2;
			var anim = rarityAnimEffects[effIndex];
			anim.gameObject.SetActive (true);
			
			// Hides the children Text1 to Text4 before playing and skips any child that is not
			// found.
			for (int j = 1; j <= 4; j++) {
				var child = anim.gameObject.transform.Find ("Text" + j);
				if (child != null) {
					child.gameObject.SetActive (false);
				}
			}
			
			anim.PlayAnimation ();
		}
	}
	
	/// <summary>
	/// Stops the rarity text animation.
	/// </summary>
	private void StopRarityTextAnimation ()
	{
		// Hides every rarity effect, not only the one playing.
		for (int i = 0; i < rarityAnimEffects.Length; i++) {
			var rarityEffect = rarityAnimEffects [i];
			rarityEffect.gameObject.SetActive (false);
		}
	}
}
