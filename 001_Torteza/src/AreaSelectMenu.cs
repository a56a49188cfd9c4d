/*
 * Drives a slide-in area menu: the left arrow opens it and the right arrow closes it. Each
 * transition plays an animation on menuBodyObj while Update rescales its position, and when the
 * animation stops a stored finish step swaps which arrow is shown. Entries are matched to links
 * from SetMenuLinks, which must run before Start, because Start hides the left arrow and every
 * entry that has no link. Tapping an entry while the menu is open changes to the linked web scene.
 */
using UnityEngine;

public class AreaSelectMenu : MonoBehaviour {
	public static string MENU_GENIE = "Genie";
	public static string MENU_DRAGON = "Dragon";
	public static string MENU_ROSENBURG = "RosenBurg";
	public Base2DViewBehaviour backgroundView;
	public Base2DViewBehaviour arrowLeftView;
	public Base2DViewBehaviour arrowRightView;
	public GameObject menuBodyObj;
	public Base2DViewBehaviour[] menuViews;
	/// <summary>
	/// Position i of this array gives the key, and the object name, for the view at position i of
	/// menuViews in Start.
	/// </summary>
	private string[] menuKeys = {MENU_GENIE, MENU_DRAGON, MENU_ROSENBURG};
	private System.Collections.Generic.Dictionary<string,string> menuLinkDic = new System.Collections.Generic.Dictionary<string, string>();
	public bool IsOpened;
	/// <summary>
	/// Set by OpenMenu or CloseMenu, run once by Update when the animation stops, then cleared;
	/// null means no transition is running.
	/// </summary>
	private System.Action animeFinishedFunc = null;
	
	private void Start () {
		if(backgroundView != null)
		{
			backgroundView.gameObject.SetActive(false);
		}
		
		if(arrowLeftView != null)
		{
			arrowLeftView.SetTouchDelegate(OnSelectedOpenOrClose);
			
			if(menuLinkDic.Keys.Count <= 0)
			{
				arrowLeftView.gameObject.SetActive(false);
			}
		}
		
		if(arrowRightView != null)
		{
			arrowRightView.SetTouchDelegate(OnSelectedOpenOrClose);
			arrowRightView.gameObject.SetActive(false);
		}
		
		if(menuViews != null)
		{
			int idx =0;
			foreach(Base2DViewBehaviour b in menuViews)
			{
				string key = menuKeys[idx];
				
				// Naming the view's object after its key lets OnSelectedMenu look up the link by
				// obj.name.
				b.gameObject.name = key;
			
				if(menuLinkDic.ContainsKey(key))
				{
					b.SetTouchDelegate(OnSelectedMenu);
				}
				else
				{
					b.gameObject.SetActive(false);
				}
			
				++idx;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(animeFinishedFunc != null)
		{
			// 位置を計算
			menuBodyObj.transform.localPosition*=GetPositionScale();
			// アニメーション再生が終了してたら終了。
			if(menuBodyObj.animation.isPlaying == false)
			{
				animeFinishedFunc();
				animeFinishedFunc = null;
			}
		}
	}
	
	private float GetPositionScale()
	{
		Camera cam = Camera.main;
		
		// Divides the viewport's aspect ratio by a 400:600 reference; a full viewport on a 960x640
		// screen gives 1.5 / 0.667 = 2.25, and a 400x600 screen gives 1.
		float rate = (400.0f/600.0f);
		float seed = ((Screen.width*cam.rect.width)/(Screen.height*cam.rect.height))/rate;
		
		return seed;
	}
	
	// 有効なメニューのみ追加する
	public void SetMenuLinks(System.Collections.Generic.Dictionary<string,string> menuDic)
	{
		if(menuDic != null)
		{
			// A null dictionary keeps the previous links; otherwise they are replaced, keeping
			// only keys equal to one of menuKeys.
			menuLinkDic.Clear();
			foreach(string key in menuDic.Keys)
			{
				if(IsMenuKey(key) == true)
				{
					menuLinkDic.Add(key, menuDic[key]);
				}
			}
		}
	}
	
	private bool IsMenuKey(string key)
	{
		foreach(string m_key in menuKeys)
		{
			if(key.CompareTo(m_key) == 0)
			{
				return true;
			}
			
		}
		return false;
	}
	
	private void OpenMenu()
	{
		IsOpened = true;
		
		backgroundView.gameObject.SetActive(true);
		arrowLeftView.gameObject.SetActive(false);
		
		menuBodyObj.animation.Play("area_select_menu_in");
		animeFinishedFunc = FinishedOpen;
	}
	
	private void CloseMenu()
	{
		arrowRightView.gameObject.SetActive(false);
		
		menuBodyObj.animation.Play("area_select_menu_out");
		animeFinishedFunc = FinishedClose;
	}
	
	private void FinishedOpen()
	{
		arrowRightView.gameObject.SetActive(true);
	}
	
	private void FinishedClose()
	{
		IsOpened = false;
		
		backgroundView.gameObject.SetActive(false);
		arrowLeftView.gameObject.SetActive(true);
	}
	
	private void OnSelectedOpenOrClose(GameObject obj)
	{
		if(AreaSelectBehaviour.IsEnabledInput() == false)
		{
			return ;
		}
		
		if(obj == arrowLeftView.gameObject)
		{
			OpenMenu();
		}
		else if(obj == arrowRightView.gameObject)
		{
			CloseMenu();
		}
	}
	
	private void OnSelectedMenu(GameObject obj)
	{
		if(AreaSelectBehaviour.IsEnabledInput() == false)
		{
			return ;
		}
		
		// IsOpened turns true when opening starts and false only after the closing animation ends,
		// so entries respond only in that span.
		if(IsOpened == false)
		{
			return ;
		}
		
		if(menuLinkDic.ContainsKey(obj.name) == true)
		{
			Gui.LayoutManager.GetInstance().ChangeSceneWebmain(Web.LayoutUrl.GetUrl(menuLinkDic[obj.name].ToString()));
		}
		else
		{
		}
	}
}
