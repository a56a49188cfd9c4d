/*
 * Runs the base flick-menu initialisation when Unity calls Start.
 */
using UnityEngine;

public class BootCampMenuPanel : BaseHomeFlickMenuRoot
{
    private void Start()
    {
        Initilize();
    }
}
