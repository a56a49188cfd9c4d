/*
 * A popup that shows a single text in its label. When closed, it runs a stored callback once and
 * destroys its own GameObject.
 */
using UnityEngine;


public class BootCampMissionHelpWindow : MonoBehaviour
{
    public UILabel label;

    private System.Action callbackOnClose;
    
                 
    public BootCampMissionHelpWindow ()
    {
    }

    public void SetText (string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }

    public void SetCallbackOnClose (System.Action _callback)
    {
        callbackOnClose = _callback;
    }

    public void OnClose ()
    {
        if (callbackOnClose != null)
        {
            callbackOnClose ();
            // The callback is dropped after it runs, so a second OnClose before the deferred
            // Destroy takes effect cannot call it again.
            callbackOnClose = null;
        }

        Destroy (gameObject);
    }    
}
