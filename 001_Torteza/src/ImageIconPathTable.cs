/*
 * Builds icon image paths from the JSON table "json/image/icon.json", held in one lazily created
 * shared instance. Callers get the instance, reload it by clearing then loading, and check IsDone
 * before asking for a path.
 */
using UnityEngine;
using LitJson;



public class ImageIconPathTable : EaBaseJsonTable {

    private const string DEFAULT_PATH = "test";

    protected static ImageIconPathTable instance = null;

    /// <summary>
    /// Does not create the instance, so it returns false until GetInstance has run.
    /// </summary>
    public static bool IsDone()
    {
        if (instance != null)
        {
            return instance.IsEndLoad();

        }
        return false;

    }
    public static void Reload()
    {

        ImageIconPathTable table = GetInstance();
        if (table != null)
        {
            table.Clear();
            table.Load();
        }
    }
    public static ImageIconPathTable GetInstance()
    {

        if (instance == null)
        {
            instance = new ImageIconPathTable();
           
        }
        return instance;
    }
	
	
	public override string GetFileName()
    {
        return "json/image/icon.json";
    }

	public string GetIconFullPath(int patternNo,string fileName)
	{
        // A non-null loader means loading is still running, so no path is returned yet.
        if(loader!=null){
        	return string.Empty;
        }
    	if (patternNo == 0)
    	{
    		return  DEFAULT_PATH +"/sample.jpg";
    	}
		
    	// For pattern 3 and "a.png" the key is "pattern3"; if that key is absent, the folder falls
    	// back to DEFAULT_PATH, giving "test/a.png".
    	string key = "pattern" + patternNo;
    	string path = string.Empty;
        if (jsonWrap != null)
        {
            if (jsonWrap.ContainsKey(key))
    	    {
    	    	path = GetValueString(key);
            }
    	    else
    	    {
    	    	path = DEFAULT_PATH;
            }
        }
        else {
            AppDebug.Log.Warning(patternNo + "," + fileName);
            return DEFAULT_PATH + "/sample.jpg";
        }

    	path = path + "/" + fileName;
    	
    	return path;
    }
}
