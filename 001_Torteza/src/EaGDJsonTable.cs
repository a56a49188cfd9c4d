/*
 * Loads a JSON table whose path a subclass supplies through GetFileName, and serves keyed lookups
 * once the table is parsed; EaAssistedInfo separately copies four user and boss-icon fields from
 * one JSON object. Load parses a cached file at once; otherwise it starts a web download and
 * registers ProcessDownload with Main to poll it. A non-null jsonWrap marks the table as loaded,
 * and a non-null loader marks a download that is still pending or has failed. The lookup methods
 * return defaults in either of those states.
 */
using UnityEngine;
using Torteza.Resource.AssetLoader;
using Torteza.Resource;

public class EaAssistedInfo
{
    public string userId;
    public string userName;
    public int bossIconPattern;
    public string bossIconFileName;

    public void Parse(JSONObject jObj)
    {
        JSONObjectWrapper jObject = new JSONObjectWrapper(jObj);
        userId = jObject.GetString("userId");
        userName = jObject.GetUnicodeString("userName", string.Empty);
        bossIconPattern = jObject.GetInt("bossIconPattern", 0);
        bossIconFileName = jObject.GetString("bossIconFileName");
    }
}


public partial class EaBaseJsonTable
{
    /// <summary>
    /// Set while a download runs and left set after a failed one. It is nulled only after a
    /// successful download.
    /// </summary>
    protected IAssetLoader loader;
    protected MiniJSONWrapper jsonWrap;

    public virtual string GetFileName()
    {
        return string.Empty;
    }

    /// <summary>
    /// Does nothing once the table is loaded, or when GetFileName returns an empty string, as the
    /// base version does.
    /// </summary>
    public void Load()
    {
        if (IsEndLoad() == true)
        {
            return;
        }

        string path = GetFileName();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        if (ResourceManager.ExitsCache(path))
        {
            LoadFromCache();
        }
        else
        {
            loader = ResourceManager.LoadWebContentsDownload(path, string.Empty);
            Main.RegistProceses(ProcessDownload);
        }
    }

    /// <summary>
    /// Dropping the parsed data makes IsEndLoad false, so the next Load reads the file again.
    /// </summary>
    public void Clear()
    {
        jsonWrap = null;
    }

    public bool IsEndLoad()
    {
        if (jsonWrap != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A download failure is checked before the parse result.
    /// </summary>
    public bool IsError()
    {
        if (loader != null && loader.IsError == true)
        {
            return true;
        }

        if (jsonWrap != null)
        {
            return jsonWrap.IsError();
        }

        return false;
    }

    private void LoadFromCache()
    {
        string path = GetFileName();
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        // The downloaded data is read back from the cache under the same path. Carriage returns,
        // line feeds and tabs are removed everywhere before parsing, including inside JSON string
        // values.
        byte[] bin = ResourceManager.LoadCache(path);
        string json = System.Text.Encoding.UTF8.GetString(bin);
        json = json.Replace("\r", string.Empty);
        json = json.Replace("\n", string.Empty);
        json = json.Replace("\t", string.Empty);
        jsonWrap = new MiniJSONWrapper(json);
    }

    /// <summary>
    /// Returns false only while the download is still running. True means there is nothing more to
    /// wait for: the download succeeded, failed, or never existed. On failure the loader is kept,
    /// so IsError reports it.
    /// </summary>
    public bool ProcessDownload()
    {
        if (loader != null)
        {
            if (loader.IsDone)
            {
                if (loader.IsError)
                {
                    return true;
                }
                else
                {
                    LoadFromCache();
                    ResourceManager.RemoveActiveAssetLoader(loader, false);
                    loader = null;
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    #region Base Get Function

    /// <summary>
    /// Lookups answer as empty while a loader is pending or has failed, and before anything has
    /// been parsed.
    /// </summary>
    public bool ContainsKey(string key)
    {
        if (loader != null || jsonWrap == null)
        {
            return false;
        }

        return jsonWrap.ContainsKey(key);
    }

    /// <summary>
    /// A missing key gives an empty string, so an empty value and an absent key look the same.
    /// </summary>
    public string GetValueString(string key)
    {
        if (loader != null || jsonWrap == null)
        {
            return string.Empty;
        }

        if (jsonWrap.ContainsKey(key))
        {
            return jsonWrap.GetString(key);
        }

        return string.Empty;
    }

    public string GetValueUnicodeString(string key)
    {
        if (loader != null || jsonWrap == null)
        {
            return string.Empty;
        }

        if (jsonWrap.ContainsKey(key))
        {
            return jsonWrap.GetUnicodeString(key, string.Empty);
        }

        return string.Empty;
    }

    /// <summary>
    /// A missing key and an unloaded table both give 0.
    /// </summary>
    public int GetValueInt(string key)
    {
        if (loader != null || jsonWrap == null)
        {
            return 0;
        }

        if (jsonWrap.ContainsKey(key))
        {
            return jsonWrap.GetInt(key, 0);
        }

        return 0;
    }

    #endregion
}
