/*
 * Holds a weapon's model id, type, colour and rarity, and turns them into a WeaponObject. It
 * builds from an asset bundle ResourceManager already holds when one exists; otherwise it uses a
 * loader that takes the cache or downloads.
 */
using UnityEngine;
using Torteza.Resource;

namespace Torteza.ea
{
	public class WeaponInfo
	{
		//! defalut construct
		public WeaponInfo()
		{
			weaponModelId	= 0;
			weaponType		= WeaponObject.Types.Sword;
			weaponColor		= 0;
			// Rarity defaults to 1 and colour to 0, so a new weapon keeps its prefab texture.
			weaponRarity	= 1;
		}
		
		//! ID
        public int				weaponModelId	{ get; set; }
		
		//! 武器種別
        public WeaponObject.Types	weaponType	{ get; set; }
		
		//!  色
		public int 				weaponColor		{ get; set; }
		
		//! レアリティ（星表示などに利用）
		public int				weaponRarity	{ get; set; }
		

		//! 読込み
		public WeaponObject Load()
		{
			WeaponObject		  _wep = null;
			string id = string.Empty;
			// Example: a weaponModelId of 42 gives "weapons/weapon_000042".
			id = "weapons/weapon_" + weaponModelId.ToString("000000");


			//! キャッシュの場合
			AssetBundle assetBundle = ResourceManager.FindAssetBundle(id);
			if (assetBundle)
			{
				_wep = new WeaponObject();
				_wep.Type  = weaponType;
				_wep.color = weaponColor;
				_wep.rarity = weaponRarity;
				_wep.SetData(assetBundle);
				
				// 生成して使うので参照カウンタを戻す
				ResourceManager.UseAssetBundle(id, assetBundle);
			}
			else
			//! ダウンロードの場合
			{
				_wep = new WeaponObject(ResourceManager.LoadAssetCacheOrDownload(id));
			}

			// Type, rarity and colour are set again here for both paths, so the loader path gets
			// them as well.
			if (_wep != null)
			{
				_wep.Type   = weaponType;
				_wep.rarity = weaponRarity;
				_wep.color  = weaponColor;
			}

			return _wep;
		}
    }
}
