// Stand-in for the engine's built-in components (UnityEngine): plain replacements with the members
// that the game's scripts call, and the few fields that a start sets to build a level. Nothing here
// draws or plays: texts, colours and sounds are states that the start can print.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        /// <summary>The camera of the first active object tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.Objects)
                    if (go.tag == "MainCamera" && go.GetComponent<Camera>() != null)
                        return go.GetComponent<Camera>();
                return null;
            }
        }

        /// <summary>Pixels from the bottom left of the screen, and the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 local = transform.rotation.Unrotate(point - transform.position);
            float focal = 0.5f * Screen.height / (float)System.Math.Tan(0.5f * fieldOfView * Mathf.Deg2Rad);
            float depth = local.z == 0 ? 1e-5f : local.z;
            return new Vector3(0.5f * Screen.width + focal * local.x / depth,
                               0.5f * Screen.height + focal * local.y / depth, local.z);
        }
    }

    public class Terrain : Behaviour
    {
        /// <summary>Heights on a square grid from the terrain's position, heights[x, z].</summary>
        public float[,] heights = new float[1, 1];
        public float cellSize = 1;

        /// <summary>The height between the grid's points, relative to the terrain.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 local = worldPosition - transform.position;
            float gx = Mathf.Clamp(local.x / cellSize, 0, heights.GetLength(0) - 1);
            float gz = Mathf.Clamp(local.z / cellSize, 0, heights.GetLength(1) - 1);
            int x = (int)gx, z = (int)gz;
            int x1 = System.Math.Min(x + 1, heights.GetLength(0) - 1), z1 = System.Math.Min(z + 1, heights.GetLength(1) - 1);
            float fx = gx - x, fz = gz - z;
            float near = heights[x, z] + (heights[x1, z] - heights[x, z]) * fx;
            float far = heights[x, z1] + (heights[x1, z1] - heights[x, z1]) * fx;
            return near + (far - near) * fz;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> mFloats = new Dictionary<string, float>();
        private Dictionary<string, Color> mColors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public void SetFloat(string propertyName, float value) { mFloats[propertyName] = value; }

        public Color GetColor(string propertyName)
        {
            Color c;
            return mColors.TryGetValue(propertyName, out c) ? c : new Color(1, 1, 1, 1);
        }

        public void SetColor(string propertyName, Color color) { mColors[propertyName] = color; }
    }

    public class MeshRenderer : Component
    {
        private Material[] mMaterials = new Material[0];

        /// <summary>Hands back a copy of the array: a changed slot counts once the array is assigned back.</summary>
        public Material[] materials
        {
            get { return (Material[])mMaterials.Clone(); }
            set { mMaterials = (Material[])value.Clone(); }
        }
    }

    public class TextMesh : Component
    {
        public string text = string.Empty;
    }

    public class GUIElement : Behaviour { }

    public class GUIText : GUIElement
    {
        public string text = string.Empty;
    }

    public class GUITexture : GUIElement
    {
        public Rect pixelInset;
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture;
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Font : Object { }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        public bool loop;
        /// <summary>How long the clip lasts: a sound that does not loop ends after it.</summary>
        public float clipLength = 1;
        private float mPlayed;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            mPlayed = 0;
        }

        public void Stop() { isPlaying = false; }

        internal void Advance(float seconds)
        {
            mPlayed += seconds;
            if (isPlaying && !loop && mPlayed >= clipLength)
                isPlaying = false;
        }
    }

    /// <summary>Moved each frame by its velocity and gravity unless kinematic; touching the terrain is a collision.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
    }

    public class Collision { }

    public class AnimationState
    {
        public string name;
        public float speed = 1;
    }

    public class Animation : Behaviour, IEnumerable
    {
        private List<AnimationState> mStates = new List<AnimationState>();

        public void AddClip(string clipName) { mStates.Add(new AnimationState { name = clipName }); }

        public bool Play() { return mStates.Count > 0; }

        public IEnumerator GetEnumerator() { return mStates.GetEnumerator(); }

        internal override Object Copy()
        {
            Animation a = (Animation)base.Copy();
            a.mStates = new List<AnimationState>();
            foreach (AnimationState s in mStates)
                a.AddClip(s.name);
            return a;
        }
    }
}
