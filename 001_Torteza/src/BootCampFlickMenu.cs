/*
 * Puts a status marker on each item of a flick-style home menu from the home info. Which marker an
 * item gets depends on its list position, read as Party, Quest or Mission. Nothing changes until
 * SetInfo has supplied the info, and UpdateInfo only refreshes once it has.
 */
using UnityEngine;

/// <summary>
/// ブートキャンプ・フリックメニューそのもの.
/// </summary>
public class BootCampFlickMenu : BaseHomeFlickMenu
{
	/// <summary>
	/// メニューの種類.
	/// </summary>
	protected enum ItemType
	{
		Party = 0,
		Quest = 1,
		Mission = 2,
		End = 3,
	}

	/// <para>ホームインフォ.</para>
	BootCampHomeInfo homeInfo;
	
///////////////////////////////////////////////////////
// メソッド

	/// <summary>
	/// ホーム情報を設定する.
	/// </summary>
	public void SetInfo( BootCampHomeInfo info )
	{
		homeInfo = info;
		
		UpdateUI();
	}
	
	/// <summary>
	/// 表示中にデータ更新.
	/// </summary>
	public override void UpdateInfo()
	{
		if( homeInfo!=null ){
			UpdateUI();
		}
	}
	
	/// <summary>
	/// 情報更新.
	/// </summary>
	protected override void UpdateUI()
	{
		if( homeInfo==null ){
			return;
		}
		
		for( int i=0; i<itemList.Count; ++i )
		{
			// Every entry in the base class list must be a BootCampFlickMenuItem, or this cast
			// throws.
			BootCampFlickMenuItem item = (BootCampFlickMenuItem)itemList[ i ];
			
			ItemType type = (ItemType)i;
			switch( type )
			{
			case ItemType.Party:
				// 支援装備がある→人.
				if( homeInfo.HasAssistedInfo() ){
					// The assisted marker takes precedence; the comment marker shows only when
					// there is no assisted info.
					item.SetInfoActive( true, SPRITE_NAME_ASSISTED );
				}else if( homeInfo.HasCommentInfo() ){
					// 応援メッセージ受信がある.
					item.SetInfoActive( true, SPRITE_NAME_COMMENT );
				}else{
					item.SetInfoActive( false, null );
				}
				break;
			
			case ItemType.Quest:
				item.SetInfoActive( false, null );
				break;
			
			case ItemType.Mission:
				// ミッション報酬未受取り.
				if( homeInfo.HasNotAcquiredBonusInMission() ){
					item.SetInfoActive( true, SPRITE_NAME_MISSION_BONUS );
				}else{
					item.SetInfoActive( false, null );
				}
				break;
			
			default:
				// Index 3 and above, including End, always have their marker hidden.
				item.SetInfoActive( false, null );
				break;
			}
		}
	}
}
