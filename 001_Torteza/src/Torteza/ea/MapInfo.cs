/*
 * Turns a map type and number into an asset bundle path and returns a MapObject, filled at once
 * from a bundle ResourceManager already has, or else waiting on a cache-or-download loader.
 */
using System;
using Torteza;
using Torteza.Resource;

namespace Torteza.ea {
	/// <summary>
	/// マップファイル情報.
	/// </summary>
	public class MapInfo {
		public enum Types {
			/// <summary>
			/// ボスマップ.
			/// </summary>
			TypeBoss = 0,
			/// <summary>
			/// クエストマップ.
			/// </summary>
			TypeQuest = 1,
			TypeHome = 2,
		}
		public MapInfo() {
		}

		/// <summary>
		/// マップの種類.
		/// </summary>
		public Types Type { get; set;}

		/// <summary>
		/// マップの番号.
		/// </summary>
		public int mapModelId { get; set;}


		/// <summary>
		/// マップ情報を元に、マップデータをだす.
		/// AssetBundleファイルが永続保存される場合は、HDD上のファイルを展開.
		/// それ以外の場合はダウンロード.
		/// </summary>
		/// <returns>The load.</returns>
		public MapObject Load() {
			var folder = string.Empty;
			var stem = string.Empty;
			// Any Type outside the three known values falls back to the quest stem.
			switch (Type) {
			case Types.TypeQuest:
				stem = "quest/map_q_";
				break;
			case Types.TypeBoss:
				stem = "boss/map_b_";
				break;
			case Types.TypeHome:
				stem = "home/map_h_";
				break;
			default:
				stem = "quest/map_q_";
				break;
			}
			// TypeBoss with mapModelId 7 gives map/boss/map_b_0007.
			folder = "map/" + stem + mapModelId.ToString("0000");

			var bundle = ResourceManager.FindAssetBundle(folder);
			// A found bundle is used synchronously and counted through UseAssetBundle; otherwise
			// IsLoadDone stays false until the loader completes.
			if (bundle) {
				var mapObj = new MapObject();
				mapObj.SetData(bundle);
				ResourceManager.UseAssetBundle(folder, bundle);
				return mapObj;
			} else {
				var mapObj = new MapObject(ResourceManager.LoadAssetCacheOrDownload(folder));
				return mapObj;
			}
		}
	}
}
