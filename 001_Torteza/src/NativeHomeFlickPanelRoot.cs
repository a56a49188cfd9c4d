/*
 * Flick panel root that adds nothing to BaseHomeFlickMenuRoot.
 */
using UnityEngine;

public class NativeHomeFlickPanelRoot : BaseHomeFlickMenuRoot 
{
}
