using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Reads the sprite data of a texture pack (TexturePacker JSON, "frames" keyed by file name) into
/// an NGUI atlas.
/// </summary>
public static class EaNGUIJson
{
	/// <summary>
	/// Replaces the sprites of the atlas with those of the data: each frame becomes a sprite named
	/// after its file without the extension, with its rectangle on the texture and, for a trimmed
	/// frame, the padding that was cut away.
	/// </summary>
	public static void LoadSpriteData(UIAtlas atlas, TextAsset asset)
	{
		if (atlas == null || asset == null)
		{
			return;
		}

		IDictionary data = MiniJSON.Json.Deserialize(asset.text) as IDictionary;
		if (data == null)
		{
			AppDebug.Log.Warning("[EaNGUIJson] not JSON: " + asset.name);
			return;
		}
		IDictionary frames = data["frames"] as IDictionary;
		if (frames == null)
		{
			AppDebug.Log.Warning("[EaNGUIJson] no frames: " + asset.name);
			return;
		}

		List<UISpriteData> sprites = new List<UISpriteData>();
		foreach (DictionaryEntry entry in frames)
		{
			IDictionary frameInfo = entry.Value as IDictionary;
			if (frameInfo == null)
			{
				continue;
			}
			IDictionary frame = frameInfo["frame"] as IDictionary;
			if (frame == null)
			{
				continue;
			}

			UISpriteData sprite = new UISpriteData();
			sprite.name = System.IO.Path.GetFileNameWithoutExtension(entry.Key.ToString());
			sprite.x = GetInt(frame, "x");
			sprite.y = GetInt(frame, "y");
			sprite.width = GetInt(frame, "w");
			sprite.height = GetInt(frame, "h");

			// A trimmed frame lost its transparent border; the padding gives the original size back.
			bool trimmed = frameInfo.Contains("trimmed") && System.Convert.ToBoolean(frameInfo["trimmed"]);
			IDictionary sourceRect = frameInfo["spriteSourceSize"] as IDictionary;
			IDictionary sourceSize = frameInfo["sourceSize"] as IDictionary;
			if (trimmed && sourceRect != null && sourceSize != null)
			{
				int left = GetInt(sourceRect, "x");
				int top = GetInt(sourceRect, "y");
				sprite.paddingLeft = left;
				sprite.paddingTop = top;
				sprite.paddingRight = GetInt(sourceSize, "w") - (left + GetInt(sourceRect, "w"));
				sprite.paddingBottom = GetInt(sourceSize, "h") - (top + GetInt(sourceRect, "h"));
			}
			sprites.Add(sprite);
		}

		atlas.spriteList = sprites;
	}

	private static int GetInt(IDictionary dic, string key)
	{
		if (!dic.Contains(key) || dic[key] == null)
		{
			return 0;
		}
		return System.Convert.ToInt32(dic[key]);
	}
}
