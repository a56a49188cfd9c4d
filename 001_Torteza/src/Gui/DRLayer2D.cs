// ===============================
//  
//　DR2DLayer　描画マネージャー
//  
// ===============================

using System.Collections.Generic;
using UnityEngine;

namespace Gui
{
    /// <summary>
    /// テクスチャ情報取得用クラス
    /// </summary>
    public class DRLayer2DTextureInfo
    {
        /// <summary>
        /// テクスチャ
        /// </summary>
        public Texture	texture;

        /// <summary>
        /// 表示位置x
        /// </summary>
        public int		U;

        /// <summary>
        /// 表示位置y
        /// </summary>
        public int		V;

        /// <summary>
        /// レンダリング高さ
        /// </summary>
        public int		H;

        /// <summary>
        /// レンダリング幅
        /// </summary>
        public int		W;
    }

    // *******************************
    //  DR2DLayer　描画マネージャー
    // *******************************
    public static class DRLayer2D
    {
	    // マテリアルリスト
	    enum ShaderType : int
	    {
            /// <summary>
            /// Values index m_material, and MAX gives its length.
            /// </summary>
            TextureCulloff,
            TextureCulloff_Alpha,
            TextureCulloff2_Alpha,
		    Culloff,
		    Culloff_Alpha,
		    MAX,
	    }
		
	    // レンダリングタイプ
	    public const int RENDER_TYPE_NON				= 0;
	    /// <summary>
	    /// Render types index Renderer and Renderer_Alpha. Type 0 maps to null delegates, and
	    /// OrderSort drops objects of that type.
	    /// </summary>
	    public const int RENDER_TYPE_QUADS_TEXTURE_CULLOFF	= 1;
	    public const int RENDER_TYPE_QUADS_CULLOFF			= 2;
	    public const int RENDER_TYPE_LINE_CULLOFF			= 3;

        // キューレベル
        public const int QUEUE_LEVEL_XXXXXX = 1;
        /// <summary>
        /// RemoveAllObject removes objects whose QueueLevel is at most the given level, so passing
        /// 1 clears NORMAL objects as well.
        /// </summary>
        public const int QUEUE_LEVEL_NORMAL = 0;

        // フォントサイズ
        public const int FONT_SIZE = 20;

        // 仮想画面
	    public static int VirtualScreenWidth = 480;
	    /// <summary>
	    /// Reference resolution that ChangeScreenScale divides the device size by.
	    /// </summary>
	    public static int VirtualScreenHeight = 800;
        const int VirtualScreenPortraitWidth = 480;
        const int VirtualScreenPortraitHeight = 800;
        const int VirtualScreenLandscapeWidth = 800;
        const int VirtualScreenLandscapeHeight = 480;

        // スクリーン情報
        public static int       DeviceScreenWidth = 0;
        public static int       DeviceScreenHeight = 0;
	    /// <summary>
	    /// Derived in ChangeScreenScale: Rate is the device size over the virtual size per axis,
	    /// Min is the smaller rate, and Scale is the rate divided by Min.
	    /// </summary>
	    public static float     ScreenScaleX = 1.0f;
	    public static float     ScreenScaleY = 1.0f;
	    public static float     ScreenRateX = 1.0f;
	    public static float     ScreenRateY = 1.0f;
	    public static float     ScreenScaleMin = 1.0f;
        public static Rect      viewportRect = new Rect();

        // カラーマクロ
        public static int ColorRGB( int r, int g, int b, int blend )
        {
            // Packs the values as ARGB with blend in the top byte, and each part is masked to 8
            // bits. ColorRGB(255,128,0) gives 0xFFFF8000, which as an int is -32768.
            return ( ( blend  & 0xff) << 24 )        |
                   ( ( r & 0xff ) << 16 )            |
                   ( ( g & 0xff ) <<  8 )            |
                   ( ( b & 0xff )       );
        }
        public static int ColorRGB( int r, int g, int b )
        {
            // Alpha defaults to 255.
            return ColorRGB( r, g, b, 255 );
        }
	
        // *******************
        //  イニシャライザ
        // *******************
        public static void Initial()
        {
            // 表示リスト生成
            m_List = new List<DR2DObject>();
            // Initial has to run before Claer, OrderSort or Drawing can use the lists.
            m_OrderList = new List<DR2DObject>();
            m_OrderList_Alpha = new List<DR2DObject>();

            // マテリアル生成
            m_material = new Material[(int)ShaderType.MAX];
		    // Each material is built once from a named shader and starts black. The textured start
		    // callbacks then overwrite the color for sprites.
		    m_material[(int)ShaderType.TextureCulloff] 		= new Material( Shader.Find( "DR2D/Texture_CullOff" ) );
		    m_material[(int)ShaderType.TextureCulloff_Alpha] 	= new Material( Shader.Find( "DR2D/Texture_CullOff_Alpha" ) );
		    m_material[(int)ShaderType.Culloff] 				= new Material( Shader.Find( "DR2D/CullOff" ) );
		    m_material[(int)ShaderType.Culloff_Alpha] 			= new Material( Shader.Find( "DR2D/CullOff_Alpha" ) );
		    m_material[(int)ShaderType.TextureCulloff].color 		= new Color( 0, 0, 0 );
		    m_material[(int)ShaderType.TextureCulloff_Alpha].color 	= new Color( 0, 0, 0 );
		    m_material[(int)ShaderType.Culloff].color 				= new Color( 0, 0, 0 );
		    m_material[(int)ShaderType.Culloff_Alpha].color 		= new Color( 0, 0, 0 );

            // レンダリングオブジェクト生成
            Renderer = new DRLayer2DRenderer[] {
                new DRLayer2DRenderer( null , null ),
                new DRLayer2DRenderer( Render_RectTextuerCullOff_Start, Render_Normal_End ),
                new DRLayer2DRenderer( Render_RectCullOff_Start, Render_Normal_End ),
                new DRLayer2DRenderer( Render_LineCullOff_Start , Render_Normal_End ),
            };
            // Same index layout as Renderer, used for the transparent list.
            Renderer_Alpha = new DRLayer2DRenderer[] {
                new DRLayer2DRenderer( null , null ),
                new DRLayer2DRenderer( Render_RectTextuerCullOff_Alpha_Start, Render_Normal_End ),
                new DRLayer2DRenderer( Render_RectCullOff_Alpha_Start , Render_Normal_End ),
                new DRLayer2DRenderer( Render_LineCullOff_Alpha_Start , Render_Normal_End ),
            };

            //  倍率の変更
            ChangeScreenScale();

            // 描画切り替えフラグ
            m_draw_flag = false;
        }

        // *******************
        //  表示リストをクリア
        // *******************
        public static void Claer()
        {
            // Empties the registered list and both sorted lists together.
            m_List.Clear();
            m_OrderList.Clear();
            m_OrderList_Alpha.Clear();
        }
	
        // *******************
        //  表示情報登録
        // *******************
        public static void AddObject( DR2DObject obj )
        {
            // Removing first means that re-adding an object moves it to the end instead of listing
            // it twice.
            m_List.Remove(obj);
            m_List.Add(obj);
        }

        // *******************
        //  表示情報削除
        // *******************
        public static void RemoveObject( DR2DObject obj )
        {
            // Does nothing if the object is not registered.
            m_List.Remove(obj);
        }

        // *******************
        //  指定レベルのオブジェクトをすべて削除
        // *******************
        public static void RemoveAllObject( int kill_level )
        {
            // Each object's QueueLevel is compared against kill_level, inclusive.
            m_List.RemoveAll( obj => obj.QueueLevel <= kill_level );
        }
	

        // *******************
        //  イメージ情報取得処理をセットする
        // ※Textureを保持しているクラスから取得できるようにするためのセットアップ
        // *******************
        public delegate DRLayer2DTextureInfo DRLayer2DImageToTextureInfo( int no );
        /// <summary>
        /// The callback must be set before ImageNoToTextureInfo is called, since that call invokes
        /// it directly.
        /// </summary>
        public static void SetImageNoToTextureInfo( DRLayer2DImageToTextureInfo func )
        {
            imagetotextureinfo = func;
        }
        public static DRLayer2DTextureInfo ImageNoToTextureInfo( int no )
        {
            // Invoking a null delegate throws, so this depends on SetImageNoToTextureInfo having
            // run.
            return imagetotextureinfo( no );
        }

        // *******************
        //  スクリーンスケール更新
        // *******************
        static bool ChangeScreenScale()
        {
            // Returns true only when the screen size differs from the stored one. The stored size
            // starts at 0, so the first call from Initial computes the scales.
            int current_window_width = Screen.width;
            int current_window_height = Screen.height;

            // 変更無い場合は計算しない
            if( DeviceScreenWidth == current_window_width &&
                DeviceScreenHeight == current_window_height )
                return false;

            // 更新
            DeviceScreenWidth = current_window_width;
            DeviceScreenHeight = current_window_height;

            // 倍率計算
            float rate_x = ( float )DeviceScreenWidth / ( float )VirtualScreenWidth;
            float rate_y = ( float )DeviceScreenHeight / ( float )VirtualScreenHeight;
            // Example: a 720x1280 device against 480x800 gives rate_x 1.5, rate_y 1.6 and min 1.5.
            float min = Mathf.Min( rate_x , rate_y );

            // 最小倍率補正
            ScreenScaleMin = min;

            ScreenScaleX = ( float )rate_x / ( float )min;
            // Continuing the example, ScreenScaleX is 1.0 and ScreenScaleY is about 1.067, so the
            // narrower axis always gets 1.
            ScreenScaleY = ( float )rate_y / ( float )min;
            ScreenRateX = rate_x;
            ScreenRateY = rate_y;
            // Needs a camera tagged as main when the size changes.
            viewportRect = Camera.main.pixelRect;

            return true;

        }


        public static void Update()
        {
            // Lets Drawing start rendering; before the first Update after Initial it does nothing.
            m_draw_flag = true;

            // After a resize, every registered object receives flag_update(127u) before being
            // recalculated.
            if( ChangeScreenScale() == true && m_List != null )
            {
                foreach( DR2DObject obj in m_List )
                {
                    // 更新要求
                    obj.flag_update( 127u );
                }
            }

            if (m_List != null)
            {
                foreach( DR2DObject obj in m_List )
                {
                    // キャラクター移動制御 //
                    obj.calculatePoint();			// 座標決定
                    // These calculations run in this fixed sequence for each object, in m_List
                    // order.
                    obj.calculateHidden();			// 非表示計算
                    obj.calculatePriority();		// プライオリティー
                    obj.calculateAlpha();			// 半透明の演算
                    obj.calculateTexturePos();	// テクスチャー位置算出
                }
            }
        }


        // *******************
        //  Z をソートする
        // *******************
        public static void OrderSort()
        {
            // Rebuilding happens under the same lock that Drawing holds; the two sorts below run
            // after the lock is released.
            lock( m_OrderList )
            {
                m_OrderList.Clear();
                m_OrderList_Alpha.Clear();
                if (m_List != null)
                {
                    float alpha;
                    foreach( DR2DObject obj in m_List )
                    {
                        // 非表示チェック
                        if( obj.HierarchicalHidden != 0 )
                            continue;

                        // 無効なレンダータイプなら処理をしない
                        if( obj.RenderType == RENDER_TYPE_NON )
                            continue;

                        // 透過度で判断
                        alpha = obj.HierarchicalAlph;
                        // Objects that are fully transparent are skipped; the rest are split by
                        // isTransparent.
                        if (alpha == 0.0f)
                            continue;

                        if( obj.isTransparent() )
                        {
                            m_OrderList_Alpha.Add(obj);
                        }
                        else
                            m_OrderList.Add(obj);
                    }
                }
            }

            // Opaque objects sort by descending HierarchicalPri and transparent ones by ascending.
            // Priorities 1, 5, 3 become 5, 3, 1 and 1, 3, 5.
            m_OrderList.Sort( DR2DObjectComparerUp );
            m_OrderList_Alpha.Sort( DR2DObjectComparerDown );
        }

        static int DR2DObjectComparerUp( DR2DObject obj1 , DR2DObject obj2 )
        {
            return obj2.HierarchicalPri - obj1.HierarchicalPri;
        }

        static int DR2DObjectComparerDown( DR2DObject obj1 , DR2DObject obj2 )
        {
            return obj1.HierarchicalPri - obj2.HierarchicalPri;
        }

        // *******************
        //  描画リストを描画
        // *******************
        public static void Drawing()
        {
            // Stays false from Initial until Update runs.
            if( m_draw_flag == false )
                return;

            lock( m_OrderList )
            {
                // レンダリング処理
                DrawRender( m_OrderList , Renderer );
                // The opaque list is drawn first, then the transparent list, each in its sorted
                // order.
                DrawRender( m_OrderList_Alpha , Renderer_Alpha );
            }
        }

        // *******************
        //  ダンプ要求
        // *******************
        public static void RequestDumObjectList()
        {
            // Sets a flag that DumpObjectList checks and clears.
            m_dumprequest |= 0x01;
        }

        // *******************
        //  ダンプ
        // *******************
        public static void DumpObjectList()
        {
            // Without a pending request, nothing is built.
            if( m_dumprequest == 0 )
                return;

            string dataline = "-----------------------------------\n";
            dataline += "-      DRLayer2D　描画リスト      -\n";
            dataline += "-----------------------------------\n";

            foreach( DR2DObject obj in m_List )
            {
                // One line per registered object: its type, priority and filename.
                dataline += obj.GetType().ToString() + "      " + obj.HierarchicalPri + "      " + obj.filename + "\n";
            }

            dataline += "\nTOTAL :: " + m_List.Count + "\n";


            // Cleared, so the next dump needs a new request.
            m_dumprequest = 0;
        }


        // -------------------------------------
        //  レンダリング処理
        // -------------------------------------
        class DRLayer2DRenderer
        {
            /// <summary>
            /// A Start/End pair brackets one batch of objects that share a render type and texture.
            /// </summary>
            public delegate void RendererStart( DR2DObject obj );
            public delegate void RendererEnd( DR2DObject obj );

            public RendererStart Start;
            public RendererEnd End;

            public DRLayer2DRenderer( RendererStart start , RendererEnd end )
            {
                Start = start;
                End = end;
            }
        }

        /// <summary>
        /// Consecutive objects with the same render type and texture share one Start/End pair. For
        /// A and B (type 1, texture X) followed by C (type 2), the calls are Start1(A), A, B,
        /// End1(A), Start2(C), C, End2(C).
        /// </summary>
        static void DrawRender( List<DR2DObject> orderlist , DRLayer2DRenderer[] renderer )
        {
            // レンダリング処理
            int priority;
            int rendertype;
            Texture texture = null;
            DR2DObject obj = null;

            // The starting value of -1 makes the first object always open a batch.
            rendertype = -1;
            priority = -1;
            int OldRenderType = -1;

            foreach( DR2DObject data in orderlist )
            {
                if( rendertype != data.RenderType || texture != data.Texture )
                {
                    rendertype = data.RenderType;
                    texture = data.Texture;

                    // This holds the render type, which is the renderer index.
                    priority = rendertype;

                    // 終了処理
                    if( OldRenderType > 0 )
                        renderer[ OldRenderType ].End( obj );

                    obj = data;
                    OldRenderType = priority;
                    renderer[priority].Start( data );
                }

                // Each object emits its own vertices between the GL.Begin of its batch's Start and
                // the GL.End of the matching End.
                data.DrawRender();
            }

            // 終了処理
            if( OldRenderType > 0 )
                renderer[ OldRenderType ].End( obj );
        }

        // -------------------------------------
        //  ポリゴンレンダー
        // -------------------------------------
        static void Render_RectTextuerCullOff_Start( DR2DObject obj )
        {
            // The batch's first object sets the texture and, if it is a DR2DSprite, the color; the
            // rest of the batch is drawn with these settings.
            Material mat = m_material[(int)ShaderType.TextureCulloff];
            if( mat.mainTexture != obj.Texture )
                mat.mainTexture = obj.Texture;

            if( obj is DR2DSprite )
            {
                DR2DSprite sprite = obj as DR2DSprite;
                mat.color = sprite.GetColor();
            }

            // Binds the material's first pass for the immediate-mode drawing that follows.
            mat.SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            // Switches coordinates to screen pixels with the origin at the bottom left.
            GL.LoadPixelMatrix();
		    // GL.QUADS takes four vertices per quad.
		    GL.Begin (GL.QUADS);
        }

        static void Render_RectTextuerCullOff_Alpha_Start( DR2DObject obj )
        {
            Material mat = m_material[(int)ShaderType.TextureCulloff_Alpha];
            if( mat.mainTexture != obj.Texture )
                mat.mainTexture = obj.Texture;

            if( obj is DR2DSprite )
            {
                DR2DSprite sprite = obj as DR2DSprite;
                mat.color = sprite.GetColor();
            }
            mat.SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            GL.LoadPixelMatrix();
		    GL.Begin (GL.QUADS);
        }

        static void Render_RectCullOff_Start( DR2DObject obj )
        {
            // The untextured material takes only the pass; nothing is set from the object.
            m_material[(int)ShaderType.Culloff].SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            GL.LoadPixelMatrix();
		    GL.Begin (GL.QUADS);
        }

        static void Render_RectCullOff_Alpha_Start( DR2DObject obj )
        {
            m_material[(int)ShaderType.Culloff_Alpha].SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            GL.LoadPixelMatrix();
		    GL.Begin (GL.QUADS);
        }

        static void Render_LineCullOff_Start( DR2DObject obj )
        {
            m_material[(int)ShaderType.Culloff].SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            GL.LoadPixelMatrix();
		    // GL.LINES takes two vertices per segment.
		    GL.Begin (GL.LINES);
        }

        static void Render_LineCullOff_Alpha_Start( DR2DObject obj )
        {
            m_material[(int)ShaderType.Culloff_Alpha].SetPass(0);

            // ----- GLモードにして描画
		    GL.PushMatrix();
            GL.LoadPixelMatrix();
		    GL.Begin (GL.LINES);
        }

        static void Render_Normal_End( DR2DObject obj )
        {
		    // Closes the Begin and pops the matrix pushed by the matching Start, so every Start
		    // must be followed by this End.
		    GL.End();
		    GL.PopMatrix();
        }


        // -------------------------------------
        //  変数
        // -------------------------------------
	    static Material[]					m_material;
        /// <summary>
        /// Set by Update and cleared by Initial; Drawing renders only while it is true.
        /// </summary>
        static bool							m_draw_flag;
        /// <summary>
        /// All registered objects; the two lists below are the visible subsets that OrderSort
        /// rebuilds.
        /// </summary>
        static List< DR2DObject >			m_List;
        static List< DR2DObject >			m_OrderList;
        static List< DR2DObject >			m_OrderList_Alpha;
	    static int							m_dumprequest;
	    /// <summary>
	    /// Set through SetImageNoToTextureInfo.
	    /// </summary>
	    static DRLayer2DImageToTextureInfo	imagetotextureinfo;
    
        /// <summary>
        /// Indexed by render type.
        /// </summary>
        static DRLayer2DRenderer[]			Renderer;
        static DRLayer2DRenderer[]			Renderer_Alpha;
    }
}
