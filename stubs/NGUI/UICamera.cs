// Stand-in for NGUI's UICamera (headless): the camera that draws the widgets.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    static Camera mCamera;

    /// <summary>The camera of the UICamera in the scene, else the main camera.</summary>
    public static Camera currentCamera => mCamera != null ? mCamera : Camera.main;

    void Awake() { mCamera = GetComponent<Camera>(); }
}
