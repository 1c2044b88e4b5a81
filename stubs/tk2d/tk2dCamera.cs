// Stand-in for 2D Toolkit (tk2d): tk2dCamera and tk2dCameraAnchor. The camera's screen extents are the screen's size,
// centred on the camera.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    public Rect ScreenExtents
    {
        get { return new Rect(-Screen.width * 0.5f, -Screen.height * 0.5f, Screen.width, Screen.height); }
    }
}

public class tk2dCameraAnchor : MonoBehaviour
{
    public Camera AnchorCamera;
}
