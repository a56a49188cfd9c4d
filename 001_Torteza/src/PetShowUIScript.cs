/*
 * Shows an event pet's status reply on NGUI widgets and forwards the panel's presses and clicks.
 * SetStatusData splits the reply into player and monster parts. The player part toggles the
 * elemental button, limit plate and reward boxes by count. The monster part derives the level, the
 * elemental still needed for the next level and both gauge fills from MonsterInfo's table. Button
 * handlers either set isPressedElemental, read through IsPressedElemental, or invoke an optional
 * Action callback.
 */
using UnityEngine;
using Torteza;

public class PetShowUIScript : MonoBehaviour
{

    /// <summary>
    /// ペットの所有者(プレイヤー)名ラベル
    /// </summary>
    public UILabel PartyNameLabel;

    /// <summary>
    /// エレメンタル獲得ボタンのオブジェクト
    /// </summary>
    public GameObject ButtonElementalObj;

    /// <summary>
    /// エレメンタル獲得ボタンのラベル
    /// </summary>
    public UILabel ButtonElementalLabel;

    /// <summary>
    /// エレメンタル獲得ポップのオブジェクト
    /// </summary>
    public GameObject PopElementalObj;

    /// <summary>
    /// エレメンタル獲得ポップのエレメンタル数ラベル
    /// </summary>
    public UILabel PopElementalNumber;

    /// <summary>
    /// エレメンタルがない場合の警告モールのオブジェクト
    /// </summary>
    public GameObject LimitPlateObj;

    /// <summary>
    /// Levelup宝箱オブジェクト
    /// </summary>
    public GameObject BoxLevelUpObj;

    /// <summary>
    /// Levelup宝箱ラベル
    /// </summary>
    public UILabel BoxLevelUpCountLabel;

    /// <summary>
    /// Self宝箱オブジェクト
    /// </summary>
    public GameObject BoxSelfObj;

    /// <summary>
    /// Self宝箱ラベル
    /// </summary>
    public UILabel BoxSelfCountLabel;

    /// <summary>
    /// モンスター名の表示ラベル
    /// </summary>
    public UILabel MonsterNameLabel;

    /// <summary>
    /// モンスターが現在所持しているエレメンタル数を表示する数字スプライト
    /// </summary>
    public EaNGUISpriteNumber  MonsterElementalGiveNumber;

    /// <summary>
    /// モンスターが次のレベルになるために必要なエレメンタル数と現在所持してるエレメンタル数の引き算した値を表記するオブジェクト
    /// </summary>
    public GameObject MonsterElementalToNextObj;

    /// <summary>
    /// モンスターが次のレベルになるために必要なエレメンタル数と現在所持してるエレメンタル数の引き算した値を表記するラベル
    /// </summary>
    public UILabel MonsterElementalToNextLabel;

    /// <summary>
    /// モンスターの次のレベルが必要なエレメンタル値を表記するオブジェクト
    /// </summary>
    public GameObject MonsterElementalToLimitObj;

    /// <summary>
    /// モンスターのエレメンタルゲージ
    /// </summary>
    public UISprite MonsterElementalGauge;

    /// <summary>
    /// モンスターのレベルゲージ
    /// </summary>
    public UISprite MonsterLevelGauge;

    /// <summary>
    /// モンスターのレベル表示ラベル
    /// </summary>
    public UILabel MonsterLevelLabel;

    /// <summary>
    /// モンスターのステータスラベル
    /// </summary>
    public UILabel MonsterStatus;

    /// <summary>
    /// レベルアップアニメーションを管理するスクリプト
    /// </summary>
    public PetLevelUpScript levelUpScript;

    /// <summary>
    /// Selfボックスを押された時に発行するアクション
    /// </summary>
    public System.Action clickBoxSelfAction;

    /// <summary>
    /// Levelupボックスを押された時に発行するアクション
    /// </summary>
    public System.Action clickBoxLevelUpAction;

    /// <summary>
    /// Limitプレートが押された時に発行するアクション
    /// </summary>
    public System.Action releaseLimitPlateAction;

    /// <summary>
    /// EXエレメンタルが押された状態か
    /// </summary>
    private bool isPressedElemental;

	// Use this for initialization
	void Start ()
    {
        // The detail pop starts hidden and appears only through SetVisiblePopElemental.
        if (PopElementalObj != null)
        {
            PopElementalObj.SetActive(false);
        }
	}

    /// <summary>
    /// API結果の反映
    /// </summary>
    /// <param name="status"></param>
    public void SetStatusData(EventPetRequest.ResponceResult status)
    {
        // Player fields drive visibility. A HaveElemental of 0 or less hides the button and pop
        // and shows the limit plate instead. Each reward box appears with its count only when that
        // count is above 0.
        SetStatusPlayer(status.Player);
        
        SetStatusMonster(status.Monster);
    }

    /// <summary>
    /// プレイヤー情報の反映
    /// </summary>
    /// <param name="playerInfo"></param>
    private void SetStatusPlayer(EventPetRequest.ResponceResult.PlayerInfo playerInfo)
    {
        // 自分の名前の反映
        PartyNameLabel.text = playerInfo.PartyName;

        // 所有エレメンタル数がある場合
        if (playerInfo.HaveElemental > 0)
        {
            // エレメンタル獲得ボタンを活性化
            ButtonElementalObj.SetActive(true);

            // 数を反映
            ButtonElementalLabel.text = playerInfo.HaveElemental.ToString();

            // エレメンタル獲得ポップの数を反映
            PopElementalNumber.text = playerInfo.HaveElemental.ToString();

            // リミットプレートを非活性に
            LimitPlateObj.SetActive(false);
        }
        // 所有数がない場合
        else
        {
            // エレメンタル数反映
            ButtonElementalLabel.text = playerInfo.HaveElemental.ToString();

            // エレメンタルボタンを非活性に
            ButtonElementalObj.SetActive(false);

            // リミットプレートを活性に
            LimitPlateObj.SetActive(true);

            // エレメンタルポップ非活性に
            PopElementalObj.SetActive(false);
        }

        // プレイヤーステータスSelf箱の反映
        if (playerInfo.ElementalBonusCount > 0)
        {
            // Self箱のオブジェクトを活性に
            BoxSelfObj.SetActive(true);

            // Self箱の数を反映
            BoxSelfCountLabel.text = playerInfo.ElementalBonusCount.ToString();
        }
        // Self箱の数が0の場合
        else
        {
            // Self箱の数を非活性に
            BoxSelfObj.SetActive(false);
        }

        // プレイヤーステータスLevelUp箱の反映
        if (playerInfo.LevelUpBonusCount > 0)
        {
            // LevelUp箱のオブジェクトを活性に
            BoxLevelUpObj.SetActive(true);

            // LevelUp箱の数を反映
            BoxLevelUpCountLabel.text = playerInfo.LevelUpBonusCount.ToString();
        }
        // LevelUp箱の数が0の場合
        else
        {
            // LevelUp箱を非活性に
            BoxLevelUpObj.SetActive(false);
        }
    }

    /// <summary>
    /// モンスター情報の反映
    /// </summary>
    /// <param name="monsterInfo"></param>
    private void SetStatusMonster(EventPetRequest.ResponceResult.MonsterInfo monsterInfo)
    {
        // モンスター名反映
        MonsterNameLabel.text = monsterInfo.Name;

        // With ElementalTable [0, 10, 30] and GiveElemental 15, the level is 2, currentIndex is 1
        // and limitLevel is 3.
        int currentLevel    = monsterInfo.GetCurrentLevel();
        int currentIndex    = currentLevel - 1;
        // The table length, not GetLimitLevel, decides whether the next-level part is shown; the
        // optional cap only affects the level gauge.
        int limitLevel      = monsterInfo.ElementalTable.Length;

        // ペットのエレメンタル数を反映
        MonsterElementalGiveNumber.SetNumber(monsterInfo.GiveElemental,true);

        // 現在の数がリミットに達しているか
        if (currentLevel < limitLevel)
        {
            // Both values are measured from the current level's start. Continuing the example,
            // levelElemental = 30 − 10 = 20 and giveElemental = 15 − 10 = 5. The label therefore
            // shows 15 to go, and the elemental gauge fills 5 / 20 = 0.25.
            int levelElemental  = monsterInfo.ElementalTable[currentIndex + 1] - monsterInfo.ElementalTable[currentIndex];
            int giveElemental   = monsterInfo.GiveElemental - monsterInfo.ElementalTable[currentIndex];

            MonsterElementalToNextObj.SetActive(true);
            MonsterElementalToNextLabel.text = (levelElemental - giveElemental).ToString();
            MonsterElementalToLimitObj.SetActive(false);

            int limLevel    = monsterInfo.GetLimitLevel();
            // Float division gives a fractional fill. Without a limitLevel the rate is 2 / 3 and
            // the coloured bar is used; with limitLevel 2 the rate reaches 1.0 and the bar turns
            // full and red.
            float levelRate = (float) (currentLevel) / (float) (limLevel);

            if (levelRate >= 1.0f)
            {
                MonsterLevelGauge.fillAmount        = 1.0f;
                MonsterLevelGauge.spriteName        = "gauge_growth_bar_red";
            }
            else 
            {
                MonsterLevelGauge.fillAmount        = levelRate;
                MonsterLevelGauge.spriteName        = "gauge_growth_bar_color";
            }


            float currentBase       = (float) (giveElemental);
            float currentLimit      = (float) (levelElemental);

            float elementalRate     = currentBase / currentLimit;
            MonsterElementalGauge.fillAmount        = elementalRate;
        }

        // リミットに達していた場合
        else
        {
            // At the last table level there is no next entry to subtract, so both gauges are
            // filled and the to-limit object replaces the remaining count.
            MonsterElementalToNextObj.SetActive(false);
            MonsterElementalToLimitObj.SetActive(true);
            MonsterLevelGauge.fillAmount         = 1.0f;
            MonsterLevelGauge.spriteName         = "gauge_growth_bar_red";
            MonsterElementalGauge.fillAmount     = 1.0f;
        }

        // レベルテキストの反映
        MonsterStatus.text = monsterInfo.GrowthStatus[monsterInfo.GetGrowthLevel()];

        // レベル数の反映
        MonsterLevelLabel.text = "Lv"+currentLevel;
    }

    /// <summary>
    /// エレメンタルボタンが継続して押されているか
    /// </summary>
    /// <returns></returns>
    public bool IsPressedElemental()
    {
        // Stays true from the press handler until the release handler or ResetPressedElemental
        // clears it.
        return isPressedElemental;
    }

    /// <summary>
    /// 押されていない状態に戻す
    /// </summary>
    public void ResetPressedElemental()
    {
        // Clears the flag without waiting for a release event.
        isPressedElemental = false;
    }

    /// <summary>
    /// 詳細ポップ表示
    /// </summary>
    /// <param name="_visible"></param>
    public void SetVisiblePopElemental(bool _visible)
    {
        if (PopElementalObj != null)
        {
            PopElementalObj.SetActive(_visible);
        }
    }

    /// <summary>
    /// レベルアップのアニメーションを再生する
    /// </summary>
    public void ShowLevelUp()
    {
        if (levelUpScript != null)
        {
            // PlayMotion ignores this call while a level-up is still running.
            levelUpScript.PlayMotion();
        }
    }

    /// <summary>
    /// レベルアップ中か
    /// </summary>
    /// <returns></returns>
    public bool IsPlayingLevelUp()
    {
        // True from PlayMotion until the banner's OnEndTweenMotion.
        return !levelUpScript.IsEndMotion();
    }

    /// <summary>
    /// エレメンタルが押され続けている場合
    /// </summary>
    private void OnPressByElemental()
    {
        isPressedElemental = true;
    }

    /// <summary>
    /// エレメンタルを離した場合
    /// </summary>
    private void OnReleaseByElemental()
    {
        isPressedElemental = false;
    }

    /// <summary>
    /// Self宝箱を開ける
    /// </summary>
    private void OnClickBoxSelf()
    {
        if (clickBoxSelfAction != null)
        {
            // The Action callbacks are optional; with none assigned, the click does nothing.
            clickBoxSelfAction();
        }
    }

    /// <summary>
    /// Levelupボックスを開ける
    /// </summary>
    private void OnClickBoxLevelUp()
    {
        if (clickBoxLevelUpAction != null)
        {
            clickBoxLevelUpAction();
        }
    }

    /// <summary>
    /// LimitプレートのAction
    /// </summary>
    private void OnReleaseByLimitPlate()
    {
        if (releaseLimitPlateAction != null)
        {
            releaseLimitPlateAction();
        }
    }
}
