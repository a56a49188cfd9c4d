/*
 * Lets any code show or hide one loading window through the static Open and Close methods. Both
 * reach the component through a static field that Awake sets and OnDestroy clears, and both do
 * nothing while no instance exists.
 */
using UnityEngine;

/// <summary>
/// ローディング中のウインドウ
/// </summary>
public class BoostLoadingWindow : MonoBehaviour
{
    /// <summary>
    /// テキストラベル 
    /// </summary>
    public UILabel textLabel = null;

    //------------------------------------------------------------------
    private static BoostLoadingWindow instance = null;

    private void Awake()
    {
        // A later Awake replaces this reference, so only the most recently awakened window is
        // controlled.
        instance = this;
    }

    //------------------------------------------------------------------
    private void Start()
    {
        // 開いているかもしれないので一応閉じておく
        Close();
    }


    //------------------------------------------------------------------
    private void OnDestroy()
    {
        // Clearing the field turns later Open and Close calls into no-ops instead of calls on a
        // destroyed object.
        instance = null;
    }

    //------------------------------------------------------------------
    /// <summary>
    /// ウインドウを開く
    /// </summary>
    /// <param name='message'>メッセージの指定</param>
    public static void Open( string message = null )
    {
        if( instance != null )
        {
            if( instance.textLabel != null )
            {
                // Nothing is shown unless textLabel is assigned; a null or empty message falls
                // back to the localized message_loading text.
                instance.gameObject.SetActive(true);

                if( string.IsNullOrEmpty(message) )
                {
                    message = Torteza.Localize.GetWord("message_loading");
                }

                instance.textLabel.text = message;
            }
        }
    }

    //------------------------------------------------------------------
    /// <summary>
    /// ウインドウを閉じる
    /// </summary>
    public static void Close()
    {
        if( instance != null )
        {
            instance.gameObject.SetActive(false);
        }
    }
}
