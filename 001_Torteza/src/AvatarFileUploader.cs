/*
 * Posts a JPEG icon with version, app id and login session fields through Unity's WWW and lets the
 * caller poll it. RequestIconJpeg starts the request and clears the last error; IsDone must then
 * be polled, since only it copies a WWW error into Error for IsError to see.
 */
using UnityEngine;

public class AvatarFileUploader
{
    string _ErrorString = string.Empty;
    
    public string Error
    {
        get
        {
            return _ErrorString;
        }
    }

    WWW www;
    bool isDone = true;

    public void RequestIconJpeg(string url, byte[] data)
    {
        WWWForm form = new WWWForm();
        form.AddBinaryData("upfile", data, "my_icon.jpg", "image/jpg");

        form.AddField("ea-version", Torteza.AppConfig.GetVersionName());
        form.AddField("connect_app_id", DrateDor.ConnectPlatform.GetConnectAppId().ToString());
        form.AddField(DrateDor.Controller.COOKIE_GAME_ID, DrateDor.Controller.LoginID);
        form.AddField(DrateDor.Controller.COOKIE_GAME_SESSION, DrateDor.Controller.ConnectSessionID);

        www = new WWW(url, form);
        _ErrorString = string.Empty;
        isDone = false;
    }

    public bool IsDone()
    {
        if (!isDone)
        {
            if (!string.IsNullOrEmpty(www.error))
            {
                _ErrorString = www.error;
            }

            isDone = www.isDone;
        }

        return isDone;
    }

    public bool IsError()
    {
        if (string.IsNullOrEmpty(_ErrorString))
        {
            return false;
        }
        
        return true;
    }
}
