/*
 * Lists two transition styles: ZoomInOut is implicitly zero and ScrollInOut is one.
 */
using UnityEngine;

namespace Torteza.ea.eaGui
{
    public enum Transtion
    {
        ZoomInOut,
        ScrollInOut,
    }
}
