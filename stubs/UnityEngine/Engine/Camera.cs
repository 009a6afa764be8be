// Stand-in for UnityEngine.Camera: renders nothing, but converts between world, viewport and screen points from its
// transform (position and rotation), its projection (orthographic size or field of view), its aspect and the pixel
// size of its target (its target texture, else the Screen).
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        bool m_Orthographic;
        float m_OrthographicSize = 5f;
        float m_FieldOfView = 60f;
        float m_NearClipPlane = 0.3f, m_FarClipPlane = 1000f;
        float m_Aspect = -1f;   // < 0: follows the target's pixel aspect
        int m_CullingMask = -1;
        CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        RenderTexture m_TargetTexture;

        Camera() { }

        /// <summary>The first enabled camera tagged "MainCamera" among the active objects of the loaded scenes.</summary>
        public static Camera main
        {
            get
            {
                foreach (var cam in FindObjectsOfType<Camera>())
                    if (cam.enabled && cam.CompareTag("MainCamera")) return cam;
                return null;
            }
        }

        public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public CameraClearFlags clearFlags { get { return m_ClearFlags; } set { m_ClearFlags = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : PixelHeight > 0 ? (float)PixelWidth / PixelHeight : 1f; }
            set { m_Aspect = value; }
        }

        int PixelWidth { get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; } }
        int PixelHeight { get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; } }

        /// <summary>Draws the view in Unity; nothing is drawn here.</summary>
        public void Render() { }

        // camera space: x right, y up, z forward (distance in front of the camera); scale of the transform is ignored
        Vector3 ToCameraSpace(Vector3 world)
        {
            var t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }
        Vector3 FromCameraSpace(Vector3 local)
        {
            var t = transform;
            return t.position + t.rotation * local;
        }
        float HalfHeightAt(float depth)
        {
            return m_Orthographic ? m_OrthographicSize : depth * (float)Math.Tan(m_FieldOfView * 0.5f * Math.PI / 180.0);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var c = ToCameraSpace(position);
            float halfH = HalfHeightAt(c.z), halfW = halfH * aspect;
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / (2f * halfW) + 0.5f, c.y / (2f * halfH) + 0.5f, c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z), halfW = halfH * aspect;
            var c = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return FromCameraSpace(c);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
        }
    }
}
