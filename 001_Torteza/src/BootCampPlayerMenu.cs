/*
 * An empty MonoBehaviour whose constructor, Start and Update do nothing.
 */
using UnityEngine;

public class BootCampPlayerMenu : MonoBehaviour
{
    public BootCampPlayerMenu ()
    {
    }

    void Start ()
    {
    }

    void Update ()
    {
    }
}
