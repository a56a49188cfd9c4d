/*
 * Fills itemRoot with one instantiated list-item prefab per command in the home info's quest data,
 * stacking them downward at fixed ITEM_HEIGHT spacing and keeping each item in itemList.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeHomeCommandMenu : BaseHomeFlickMenuPanel
{
	public Transform itemRoot;

	private const string PREFAB_ITEM = "native-home/sub/FullNativeHomeCommandListItem";
	private const int ITEM_HEIGHT = 115;

	private NativeHomeCommandInfo info;
	private List<NativeHomeCommandListItem> itemList = new List<NativeHomeCommandListItem>();

	private void OnDestroy()
	{
	}

	public void SetInfo(NativeHomeMainInfo homeInfo)
	{
		this.info = homeInfo.questInfo;

		// With no quest info, no items are created.
		if (this.info != null)
		{
			float itemY = 0f;
			foreach (NativeHomeCommandInfo.Command command in info.commandList)
			{
				//項目の動的作成
				var itemObject = PrefabTools.Instantiate(PREFAB_ITEM, this.itemRoot, true);
				itemObject.transform.localPosition = new Vector3(0f, itemY, 0f);
				var item = itemObject.GetComponent<NativeHomeCommandListItem>();
				item.SetCommand(command);
				this.itemList.Add(item);

				// Each item sits 115 units below the previous one: y = 0, -115, -230, and so on.
				itemY -= ITEM_HEIGHT;
			}
		}
	}
}
