// Stands in for Unity's renderers, materials, cameras and canvases (UnityEngine), for running the game's scripts without the engine.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private static readonly List<string> sortingLayers = new List<string> { "Default" };

        private Material shared;
        private bool ownsMaterial;

        public bool enabled { get; set; } = true;

        // Reading gives this renderer its own copy of the material, as Unity does.
        public Material material
        {
            get
            {
                if (!ownsMaterial && shared != null)
                {
                    string original = shared.name;
                    shared = Instantiate(shared);
                    shared.name = original + " (Instance)";
                    ownsMaterial = true;
                }
                return shared;
            }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        public Material sharedMaterial
        {
            get { return shared; }
            set
            {
                shared = value;
                ownsMaterial = false;
            }
        }

        public int sortingLayerID { get; set; }

        // Layer names get ids in the order they are first used; "Default" is 0.
        public string sortingLayerName
        {
            get { return sortingLayerID >= 0 && sortingLayerID < sortingLayers.Count ? sortingLayers[sortingLayerID] : "Default"; }
            set
            {
                // Ids here are positions in one static list that lasts for the whole process, and
                // an unknown name is added as a new layer. In Unity, sorting layers are fixed in
                // the project settings and their ids are not list positions.
                int id = sortingLayers.IndexOf(value ?? "Default");
                if (id < 0)
                {
                    sortingLayers.Add(value);
                    id = sortingLayers.Count - 1;
                }
                sortingLayerID = id;
            }
        }

        public int sortingOrder { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;

        public Sprite sprite { get; set; }

        public bool flipX { get; set; }

        public bool flipY { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        internal Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get { return positions.Length; }
            set
            {
                Vector3[] resized = new Vector3[Math.Max(0, value)];
                Array.Copy(positions, resized, Math.Min(positions.Length, resized.Length));
                positions = resized;
            }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < positions.Length)
            {
                positions[index] = position;
            }
        }
    }

    // Values are kept in immutable maps so a copy made by Instantiate does not share changes.
    public class Material : Object
    {
        private ImmutableDictionary<string, Color> colors = ImmutableDictionary<string, Color>.Empty;
        private ImmutableDictionary<string, float> floats = ImmutableDictionary<string, float>.Empty;

        internal Material(string name)
        {
            this.name = name;
        }

        public void SetColor(string name, Color value)
        {
            colors = colors.SetItem(name, value);
        }

        public void SetFloat(string name, float value)
        {
            floats = floats.SetItem(name, value);
        }

        internal Color GetColorInternal(string name)
        {
            return colors.TryGetValue(name, out Color value) ? value : new Color(0f, 0f, 0f, 0f);
        }

        internal float GetFloatInternal(string name)
        {
            return floats.TryGetValue(name, out float value) ? value : 0f;
        }

        internal bool HasColorInternal(string name)
        {
            return colors.ContainsKey(name);
        }

        internal bool HasFloatInternal(string name)
        {
            return floats.ContainsKey(name);
        }
    }

    // Nothing is drawn, so a particle system has nothing to play.
    public sealed class ParticleSystem : Component
    {
        public void Play()
        {
        }
    }

    // An orthographic camera centred on its position, over Screen's pixels (limited to rect).
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (!camera.enabled)
                    {
                        continue;
                    }
                    if (camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                    if (first == null)
                    {
                        first = camera;
                    }
                }
                // When no enabled camera is tagged MainCamera, this gives the first enabled camera
                // found; Unity gives null in that case.
                return first;
            }
        }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public bool orthographic { get; set; } = true;

        public float orthographicSize { get; set; } = 5f;

        public float aspect
        {
            get { return PixelWidth / PixelHeight; }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            // The mapping ignores the camera's rotation and the orthographic flag, so a camera set
            // to perspective still maps as orthographic here, unlike Unity.
            Vector3 centre = transform.position;
            float vx = (position.x - rect.xMin * Screen.width) / PixelWidth;
            float vy = (position.y - rect.yMin * Screen.height) / PixelHeight;
            return new Vector3(
                centre.x + (vx - 0.5f) * 2f * orthographicSize * aspect,
                centre.y + (vy - 0.5f) * 2f * orthographicSize,
                centre.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(
                rect.xMin * Screen.width + viewport.x * PixelWidth,
                rect.yMin * Screen.height + viewport.y * PixelHeight,
                viewport.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 centre = transform.position;
            return new Vector3(
                (position.x - centre.x) / (2f * orthographicSize * aspect) + 0.5f,
                (position.y - centre.y) / (2f * orthographicSize) + 0.5f,
                position.z - centre.z);
        }

        private float PixelWidth
        {
            get { return Math.Max(1f, Screen.width * rect.width); }
        }

        private float PixelHeight
        {
            get { return Math.Max(1f, Screen.height * rect.height); }
        }

        // Called by Host.Reset; cameras keep no shared state.
        internal static void ResetState()
        {
        }
    }

    public sealed class Canvas : Behaviour
    {
        // The topmost Canvas among this one and its parents.
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        public RenderMode renderMode { get; set; }

        public bool overrideSorting { get; set; }

        public float scaleFactor { get; set; } = 1f;

        public int sortingOrder { get; set; }

        /// <summary>
        /// Does nothing here; in Unity it brings every canvas and its layout up to date.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float alphaValue = 1f;

        public float alpha
        {
            get { return alphaValue; }
            set { alphaValue = Math.Clamp(value, 0f, 1f); }
        }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;
    }
}
