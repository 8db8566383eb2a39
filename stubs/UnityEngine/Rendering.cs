// Stand-in for the Unity engine (UnityEngine): renderers, materials, textures, lights, cameras, particles and UI.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
        public Material sharedMaterial;
        [System.NonSerialized] bool ownMaterial;

        // Each renderer gets its own copy of a shared material the first time it is read.
        public Material material
        {
            get
            {
                if (!ownMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownMaterial = true;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Always a new shader carrying the given name, whereas Unity returns null when no
            // shader of that name is found.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
        public Shader shader;
        public Vector2 mainTextureScale = new Vector2(1, 1);
        public Vector2 mainTextureOffset;
        Dictionary<string, object> properties = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            shader = source.shader;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public void SetInt(string name, int value)
        {
            properties[name] = value;
        }

        public int GetInt(string name)
        {
            return properties.TryGetValue(name, out object value) ? (int)value : 0;
        }

        public void SetFloat(string name, float value)
        {
            properties[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }
    }

    public class Texture : Object
    {
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Every argument is ignored, so the texture keeps no size or format, unlike Unity's
        /// RenderTexture, which exposes width, height, depth and format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
        }
    }

    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public const float screenWidth = 1920;
        public const float screenHeight = 1080;

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.enabled && camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        // A perspective ray from the camera through a pixel of the 1920x1080 screen (origin bottom left).
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((pos.x / screenWidth * 2 - 1) * tan * screenWidth / screenHeight, (pos.y / screenHeight * 2 - 1) * tan, 1);
            // The ray starts at the camera position and orthographicSize is ignored, whereas Unity
            // starts the ray on the near clip plane and casts parallel rays for orthographic
            // cameras.
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / (local.z * tan * screenWidth / screenHeight) + 1) / 2 * screenWidth, (local.y / (local.z * tan) + 1) / 2 * screenHeight, local.z);
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Starts stopped and only toggles this flag, so no particles are emitted. Unlike Unity,
        /// where playOnAwake defaults to true, it does not begin playing by itself.
        /// </summary>
        bool playing;
        MinMaxCurve rate;
        MinMaxCurve velocityX;
        MinMaxCurve velocityZ;

        public bool isPlaying
        {
            get { return playing; }
        }

        public void Play()
        {
            playing = true;
        }

        public void Stop()
        {
            playing = false;
        }

        public EmissionModule emission
        {
            get { return new EmissionModule { system = this }; }
        }

        public VelocityOverLifetimeModule velocityOverLifetime
        {
            get { return new VelocityOverLifetimeModule { system = this }; }
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMin = constantMax = constant;
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        // The modules are handles: what is written to them goes straight to their system.
        public struct EmissionModule
        {
            internal ParticleSystem system;

            public MinMaxCurve rateOverTime
            {
                get { return system.rate; }
                set { system.rate = value; }
            }
        }

        public struct VelocityOverLifetimeModule
        {
            internal ParticleSystem system;

            public MinMaxCurve x
            {
                get { return system.velocityX; }
                set { system.velocityX = value; }
            }

            public MinMaxCurve z
            {
                get { return system.velocityZ; }
                set { system.velocityZ = value; }
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Texture texture;
        public Material material;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Slider : Behaviour
    {
        public float minValue;
        public float maxValue = 1;
        float current;

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class GridLayoutGroup : Behaviour
    {
        public Vector2 spacing;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button;
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Assertions
{
    // Only named in using directives of the scripts.
    public static class Assert
    {
    }
}

namespace UnityEngine.SceneManagement
{
    // Only named in using directives of the scripts.
    public static class SceneManager
    {
    }
}
