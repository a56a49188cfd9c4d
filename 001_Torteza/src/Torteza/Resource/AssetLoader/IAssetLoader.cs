/*
 * A read-only contract shared by asset loaders. It exposes completion and error flags for polling,
 * the loaded asset as an object, text or image, and the HTTP data behind a load in progress. It
 * also offers a not-found flag, cancelling the request, and destroying the load.
 */
using	Torteza.Net;

namespace Torteza.Resource.AssetLoader
{
	/// <summary>
	/// アセットローダの共通管理用インタフェースクラス
	/// </summary>
	public interface IAssetLoader
	{
		bool IsDone{
			get;
		}
		
		bool IsError{
			get;
		}
		
		object GetAsset{
			get;
		}
		
		string Name{
			get;
		}

		/// <summary>テキストファイルデータ</summary>
		string Text{
			get;
		}
		
		/// <summary>画像ファイルデータ</summary>
		UnityEngine.Texture2D Image{
			get;
		}

		/// <summary>
		/// 処理を破棄
		/// </summary>
		void	Destroy();

		/// <summary>ロード実行中の状態管理が必要なため</summary>
		IHttpData HttpObj{
			get;
		}

		/// <summary>指定ファイルがない</summary>
		bool IsNotFound{
			get;
		}
	
		/// <summary>ロード中の通信キャンセル</summary>
		void	CancelHttpRequest();
	}
}
