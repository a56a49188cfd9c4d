/// <summary>
/// Shows a skill cut-in: PlayCutIn activates the object, loads the skill's name and text sprites by
/// number, sizes each to its atlas frame, plays the normal or critical clip, and shows the
/// attacker's name. IsPlaying reports true from then until OnEndAnimation runs, and Start hides the
/// object until the first PlayCutIn.
/// </summary>
public class EaMatchBattleSkillUI : EaMatchBaseUI {
	const string ANIME_CUT_IN			= "match_skill_cutin";
	const string ANIME_CUT_IN_CRITICAL	= "match_skill_cutin_critical";
	
	public UISprite nameSprite;
	public UISprite contentsBaseSprite;
	public UISprite contentsFadeSprite;
	public UISprite criticalBaseSprite;
	public UISprite criticalFadeSprite;
	
	public UISprite			playerNameBaseSprite;
	public UILabel			playerNameLabel;
	
	private bool			isPlaying;
	
	//再生開始（何番のスキルを再生し、効果時のカットイン予告を行うかを指定する）
	public void PlayCutIn(int skillNumber, bool isCritical, string playerName) {
		
		gameObject.SetActive(true);
		
		//再生するスキルの固定画像を設定
		nameSprite.spriteName = "skill_name_" + skillNumber;
		// Width and height are read from the atlas entry just assigned, so a 256x64 frame is drawn
		// at 256x64.
		int spriteCul	= nameSprite.GetAtlasSprite().width;
		int spriteRow	= nameSprite.GetAtlasSprite().height;
		nameSprite.SetDimensions(spriteCul,spriteRow);
		
		//ベース画像
		contentsBaseSprite.spriteName = "skill_text_" + skillNumber;
		spriteCul		= contentsBaseSprite.GetAtlasSprite().width;
		spriteRow		= contentsBaseSprite.GetAtlasSprite().height;
		contentsBaseSprite.SetDimensions(spriteCul,spriteRow);
		
		//フェード画像
		contentsFadeSprite.spriteName = "skill_text_" + skillNumber;
		spriteCul		= contentsFadeSprite.GetAtlasSprite().width;
		spriteRow		= contentsFadeSprite.GetAtlasSprite().height;
		contentsFadeSprite.SetDimensions(spriteCul,spriteRow);
		
		//通常攻撃時には、カットイン専用のアニメーションを再生
		string playAnimeName = ANIME_CUT_IN;
		// The critical clip replaces the normal one.
		if (isCritical) {
			playAnimeName = ANIME_CUT_IN_CRITICAL;
		}
		
		//パラメータに基づいたアニメーションを再生
		animation.Play(playAnimeName);
		
		//攻撃者の名前を表示
		if (playerNameBaseSprite != null) {
			playerNameBaseSprite.gameObject.SetActive(true);
		}
		if (playerNameLabel != null) {
			playerNameLabel.text = playerName;
		}
		
		// This stays true until OnEndAnimation clears it.
		isPlaying = true;
	}
	
	public bool IsPlaying() {
		return (isPlaying);
	}
	
	void Start() {
		// The object starts hidden.
		gameObject.SetActive(false);
	}
	
	void Update() {

	}
	
	//アニメーション再生の終了のイベント
	void OnEndAnimation() {
		
		// Only the name base is hidden here; the label keeps its last text.
		if (playerNameBaseSprite != null) {
			playerNameBaseSprite.gameObject.SetActive(false);
		}
		
		isPlaying = false;
	}
}
