/*
 * A weapon model wrapper. Create builds the object through the base class, scales it by 0.75 and
 * applies a colour texture when color is non-zero. SetColor loads a texture named after the
 * bundle's main asset and the colour id and puts it on every material of the active mesh
 * renderers. Clear destroys those material instances before the base clear, and the size helpers
 * read the first mesh renderer's bounds.
 */
using UnityEngine;

namespace Torteza.ea
{
    public class WeaponObject : ModelObject
    {
        /// <summary>
        /// Values are numbered from 0 in declaration order, as the trailing comments show, so
        /// inserting a value shifts every later number.
        /// </summary>
        public enum Types
        {
            UnArmed, 	// 0 素手
            Sword, 	// 1 剣類
            Dagger, 	// 2 短剣類
            Mace, 	// 3 メイス系
            Wand, 	// 4 杖類
            Gun, 	// 5 銃器系
            Spear, 	// 6 槍・弓矢類
            Punch,	// 7 格闘（拳）
            Shield	// 8 盾
        }

        
        public WeaponObject():base() {}
        public WeaponObject ( Resource.AssetLoader.IAssetLoader loader ) : base (loader) {}

        //! 武器種別
        public Types Type { get; set; }

        //! 色
        public int color { get; set; }

        //! レアリティ
        public int rarity { get; set; }

        //! 初期化
        protected override void init()
        {
            base.init();

            // Sword is the default type, the same as in WeaponInfo's constructor.
            this.Type  = Types.Sword;
        }

        public override GameObject Create ()
        {
            base.Create();
			
			// アイコンで表示すると大きすぎるので小さく！
			obj.transform.localScale *=0.75f;

            // A colour of 0 keeps the prefab's texture.
            if ( color != 0 ) SetColor ( color );

            return obj;
        }

        public bool SetColor ( int colId )
        {
            bool _ret = false;
            AssetBundle assetBundle = this.assetBundle as AssetBundle;
            
            if ( assetBundle )
            {
                // 一瞬で消えると色が変わらないのでロード後、存在するのを確認してから反映する
                if (!obj.activeSelf) obj.SetActive(true);
                
                // Example: a main asset named "wpn_prefab" with colId 3 gives the texture name
                // "wpn_03".
                string key = assetBundle.mainAsset.name.Replace ( "_prefab", string.Empty);
                string fileName = key + "_" + colId.ToString("00");
                Texture Texture = assetBundle.Load( fileName , typeof ( Texture ) ) as Texture;
                
                // If no texture has that name, nothing changes and false is returned.
                if ( Texture )
                {
                    foreach ( MeshRenderer rend in obj.GetComponentsInChildren<MeshRenderer>(false) )
                    {
                        foreach ( Material mat in rend.materials )
                        {
                            // Returns true only if at least one material actually changed texture;
                            // color is updated only then. The texture is still assigned to every
                            // material.
                            if (mat.mainTexture.name != Texture.name)
                            {
                                _ret   = true;
                                color  = colId;
                            }
                            mat.mainTexture = Texture;
                        }
                    }
                }
            }
            return  _ret;
        }

        //! 破棄
        public override void Clear()
        {
            // manetialの削除
            if (obj)
            {
                // Activated first, because the search below skips inactive objects and would
                // otherwise find no renderers.
                if (!obj.activeSelf) obj.SetActive(true);
                
                foreach (MeshRenderer rend in obj.GetComponentsInChildren<MeshRenderer>(false))
                {
                    foreach (Material material in rend.materials)
                    {
                        // materials returns per-renderer instances, and those are destroyed here.
                        UnityEngine.Object.DestroyImmediate(material);
                    }
                }
            }
            
            base.Clear();
        }

        public float GetModelWidth()
        {
        	// village 内で表示、非表示制御したので強制表示
					if (!obj.activeSelf)
						obj.SetActive(true);

            float wModelWidth = 0.0f;
	        // Only active mesh renderers count, so the width is 0 when there are none.
	        // GetModelHeight and GetModelSize do not force the object active first.
	        MeshRenderer[] rend = obj.GetComponentsInChildren<MeshRenderer>();
	        if (rend != null && rend.Length > 0)
	        {
	        	wModelWidth = rend[0].bounds.size.x;
	        }
            return wModelWidth;
        }
        public float GetModelHeight()
        {
            float wModelHeight = 0.0f;
	        MeshRenderer[] rend = obj.GetComponentsInChildren<MeshRenderer>();
	        if (rend != null && rend.Length > 0)
	        {
	        	wModelHeight = rend[0].bounds.size.y;
	        }
            return wModelHeight;
        }
        public Vector3 GetModelSize()
        {
            Vector3 wModelSize = Vector3.zero;
	        MeshRenderer[] rend = obj.GetComponentsInChildren<MeshRenderer>();
	        if (rend != null && rend.Length > 0)
	        {
	        	wModelSize = rend[0].bounds.size;
	        }
            return wModelSize;
        }
    }
}
