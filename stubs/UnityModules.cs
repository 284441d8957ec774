// Stand-in for Unity's modules and UI packages that CWPlus calls: input (UnityEngine.Input and the
// Input System's Mouse), camera, physics raycasts, textures and sprites, the uGUI canvas and image
// (UnityEngine.UI), TextMeshPro (TMPro), CurvedUI and ProceduralImage. Not Unity: nothing is drawn;
// the components hold what a renderer would draw, for the host to read.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public static class Input
    {
        private static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), next = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);

        // Host side: a pressed key reads as GetKeyDown on the next frame only, and is held until released.
        public static void Press(KeyCode key)
        {
            next.Add(key);
            held.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        internal static void NextFrame()
        {
            down = next;
            next = new HashSet<KeyCode>();
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : MonoBehaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : MonoBehaviour
    {
        public float alpha = 1f;
    }

    public sealed class Camera : MonoBehaviour
    {
        public float fieldOfView = 60f;

        public static Camera main => Object.FindObjectOfType<Camera>();

        // Perspective projection onto the screen; z is the depth in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + l.x * f / l.z, Screen.height * 0.5f + l.y * f / l.z, l.z);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
    }

    public abstract class Collider : MonoBehaviour
    {
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, out float distance);
    }

    // An axis-aligned box around the transform's position.
    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override bool Raycast(Vector3 origin, Vector3 direction, out float distance)
        {
            var c = transform.TransformPoint(center);
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (var i = 0; i < 3; i++)
            {
                float lo = c[i] - size[i] / 2f, hi = c[i] + size[i] / 2f;
                if (Math.Abs(direction[i]) < 1e-7f)
                {
                    if (origin[i] < lo || origin[i] > hi) near = float.PositiveInfinity;
                    continue;
                }
                float a = (lo - origin[i]) / direction[i], b = (hi - origin[i]) / direction[i];
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            distance = near;
            return near >= 0f && near <= far;
        }
    }

    public static class Physics
    {
        // A hit for every active collider the ray meets within the distance, in no set order.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Object.All.OfType<Collider>().ToArray())
                if (c.gameObject.activeInHierarchy && c.Raycast(origin, d, out var t) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * t, distance = t, collider = c });
            return hits.ToArray();
        }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Object
    {
        public readonly int width, height;
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        // Uploads the pixels to the GPU in Unity; there is no GPU here.
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }
}

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public static Mouse current = new Mouse();

        // Host side: set before a frame; the frame clears it.
        public readonly Controls.Vector2Control delta = new Controls.Vector2Control();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control
    {
        public Vector2 value;

        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }

    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    // Lays its children out in Unity; here they keep the positions they are given.
    public abstract class LayoutGroup : MonoBehaviour { }

    public class HorizontalLayoutGroup : LayoutGroup { }
}

namespace UnityEngine.UI.ProceduralImage
{
    public class ProceduralImage : Image
    {
        private Type modifierType;
        public float BorderWidth, FalloffDistance;

        // Setting the modifier type adds that modifier to the object.
        public Type ModifierType
        {
            get => modifierType;
            set
            {
                modifierType = value;
                if (!gameObject.comps.Any(value.IsInstanceOfType)) gameObject.AddComponent(value);
            }
        }
    }

    public class UniformModifier : MonoBehaviour
    {
        public float Radius;
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { TopLeft, Center, MidlineLeft, Bottom }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f, fontSizeMin, fontSizeMax;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true, enableAutoSizing;

        public Bounds textBounds { get; private set; }

        // The ink box, in the text's own space: centred in its rect, 0.6 of the font size a character.
        public void ForceMeshUpdate()
        {
            var c = rectTransform.rect.center;
            textBounds = new Bounds(new Vector3(c.x, c.y), new Vector3((text ?? "").Length * fontSize * 0.6f, fontSize));
        }
    }
}

namespace CurvedUI
{
    public class CurvedUISettings : UnityEngine.MonoBehaviour
    {
        // Bends the children's meshes in Unity; nothing is drawn here.
        public void AddEffectToChildren() { }
    }
}
