/*
 * Describes a monster by model id, scale, colour, element and HP fields, and turns the model id
 * into a MonsterObject. Load looks under the monster bundle path and otherwise uses the
 * cache-or-download loader. LoadInStreamingAssets builds a platform-specific StreamingAssets path
 * and uses LoadStreamingAssets instead. Either way a bundle ResourceManager already holds is used
 * at once and counted with UseAssetBundle, and Info is set to this object.
 */
using Torteza;
using Torteza.Resource;

namespace Torteza.ea {
	/// <summary>
	/// モンスター情報.
	/// </summary>
	public class MonsterInfo {
		public MonsterInfo() {
			// With the default id the bundle path is monster/m1000.
			this.monsterModelId = 1000;  // ＦＩＲＳＴ＿３D
			this.scale = 1.0f;
			this.colorId = 0;
			this.element = 0;
		}
		
		public int HP { get; set;}
		public int MaxHP { get; set;}
		public float HpPercent { get; set;}
		
		/// <summary>
		/// 使用するモンスターの種類.
		/// </summary>
		public int monsterModelId { get; set;}
		/// <summary>
		/// モンスターの最終的な大きさ.
		/// </summary>
		public float scale { get; set;}

		public int colorId { get; set;}

		public int element { get; set;}


		/// <summary>
		/// モンスター情報を元に、モンスターデータをだす.
		/// AssetBundleファイルが永続保存される場合は、HDD上のファイルを展開.
		/// それ以外の場合はダウンロード.
		/// </summary>
		/// <returns>The load.</returns>
		public MonsterObject Load() {
			var folder = string.Empty;
			
			// monsterModelId 42 gives monster/m0042.
			folder = "monster/m" + monsterModelId.ToString("0000");
		
			var bundle = ResourceManager.FindAssetBundle(folder);
			if (bundle) {
				var monsterObj = new MonsterObject();
				monsterObj.SetData(bundle);
				ResourceManager.UseAssetBundle(folder, bundle);
				monsterObj.Info = this;
				return monsterObj;
			} else {
				var monsterObj = new MonsterObject(ResourceManager.LoadAssetCacheOrDownload(folder));
				monsterObj.Info = this;
				return monsterObj;
			}
		}
        /// <summary>
        /// モンスター情報を元に、StreamingAssetsのモンスターデータをだす.
        /// </summary>
        /// <returns>The in streaming assets.</returns>
        public MonsterObject LoadInStreamingAssets() {
			// The same id 42 becomes the platform folder plus /monster/st_m0042 plus the bundle
			// extension, and this full string is also the key passed to FindAssetBundle.
			var folder = AppConfig.GetPlatformFolderName() + "/monster/st_m" + monsterModelId.ToString("0000") + AppConfig.AssetBundleExtension;
		
			var bundle = ResourceManager.FindAssetBundle(folder);
			if (bundle) {
				var monsterObj = new MonsterObject();
				monsterObj.SetData(bundle);
				ResourceManager.UseAssetBundle(folder, bundle);
                monsterObj.Info = this;
                return monsterObj;
			} else {
				var monsterObj = new MonsterObject(ResourceManager.LoadStreamingAssets(folder));
				monsterObj.Info = this;
				return monsterObj;
			}
		}
	}	
}
