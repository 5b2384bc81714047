// Stand-in for UnityEngine.Camera: keeps its settings and casts viewport rays from its pose, FOV and aspect; renders nothing.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        /// <summary>
        /// This is a fixed portrait ratio unless set; Unity derives the aspect from the screen or
        /// the target texture.
        /// </summary>
        public float aspect { get; set; } = 1080f / 1920f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in FindObjectsOfType<Camera>())
                {
                    if (!c.isActiveAndEnabled)
                    {
                        continue;
                    }
                    if (c.tag == "MainCamera")
                    {
                        return c;
                    }
                    // The fallback is the first enabled camera with any tag; Unity's Camera.main
                    // gives null when no enabled camera is tagged MainCamera.
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            var rot = transform.rotation;
            var pos = transform.position;
            if (orthographic)
            {
                var offset = new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane);
                return new Ray(pos + rot * offset, rot * Vector3.forward);
            }
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var dir = rot * new Vector3(x * tan * aspect, y * tan, 1f);
            return new Ray(pos + dir * nearClipPlane, dir);
        }

        public void Render()
        {
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1
    }
}
