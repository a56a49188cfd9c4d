using UnityEngine;

/// <summary>
/// WLNGUIRootController.
/// </summary>
public class WLNGUIRootController : MonoBehaviour
{
}
