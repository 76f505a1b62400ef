// Stand-in for UnityEngine.Camera and UnityEngine.Screen (headless): orthographic conversions between screen, viewport and world.
namespace UnityEngine
{
    /// <summary>A fixed portrait screen.</summary>
    public static class Screen
    {
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
    }

    /// <summary>
    /// Orthographic, looking along +z from its position (rotation is not used): the view is 2*orthographicSize world units high
    /// and aspect times that wide. The default size makes 1 world unit = 1 screen pixel, world origin at the screen centre.
    /// </summary>
    public class Camera : Behaviour
    {
        static Camera fallback;
        public float orthographicSize = Screen.height / 2f;

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The first enabled camera on an active object tagged "MainCamera"; else a created default one.</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType(typeof(Camera)))
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                if (fallback == null)
                {
                    var go = new GameObject("Main Camera");
                    go.tag = "MainCamera";
                    fallback = go.AddComponent<Camera>();
                }
                return fallback;
            }
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (v.x * 2f - 1f) * orthographicSize * aspect, p.y + (v.y * 2f - 1f) * orthographicSize, p.z + v.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 p = transform.position;
            return new Vector3((w.x - p.x) / (2f * orthographicSize * aspect) + 0.5f, (w.y - p.y) / (2f * orthographicSize) + 0.5f, w.z - p.z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 s) { return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = WorldToViewportPoint(w);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}
