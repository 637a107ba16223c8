/*
 * Implements the bowl's behaviour as a grabbable object. At Start it builds a model out of
 * collider-less primitives and borrows grab, drop and pocket sounds from another one-handed item,
 * and only then runs the base setup. The first activation while someone holds it marks the bowl as
 * eaten and passes the holder and the bowl to VomitRunner.Begin; any later activation does
 * nothing. HideBowl lets other code hide the meshes afterwards. Mats creates four coloured
 * materials on first use and caches them, so every bowl shares them.
 */
using System;
using UnityEngine;

namespace TikkaMasala
{
    public class TikkaMasalaItem : GrabbableObject
    {
        bool eaten;
        bool visualBuilt;

        public override void Start()
        {
            // Runs before base.Start so the model and borrowed sounds exist by the time the base
            // setup runs.
            BuildVisual();
            BorrowVanillaSounds();
            base.Start();
        }

        public override void ItemActivate(bool used, bool buttonDown = true)
        {
            // Called even on an eaten bowl, so the base handling happens on every press.
            base.ItemActivate(used, buttonDown);
            // One-shot guard: once eaten, further presses are ignored; a press with no holder
            // returns without using up the bowl.
            if (eaten) return;
            if (playerHeldBy == null) return;
            eaten = true;
            VomitRunner.Begin(playerHeldBy, this);
        }

        internal void HideBowl()
        {
            // Exceptions are swallowed, so a failure leaves the bowl visible instead of throwing
            // into the caller.
            try { EnableItemMeshes(false); }
            catch (System.Exception) { }
        }

        void BuildVisual()
        {
            // Stops a second call from stacking a duplicate model under the same object.
            if (visualBuilt) return;
            visualBuilt = true;
            try
            {
                Transform model = new GameObject("Model").transform;
                model.SetParent(transform, false);

                // bowl: a wide shallow cylinder
                Part(model, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0f),
                    new Vector3(0.24f, 0.035f, 0.24f), Quaternion.identity, Mats.Bowl);
                // foot of the bowl
                Part(model, PrimitiveType.Cylinder, new Vector3(0f, -0.03f, 0f),
                    new Vector3(0.14f, 0.02f, 0.14f), Quaternion.identity, Mats.Bowl);
                // sauce filling
                Part(model, PrimitiveType.Sphere, new Vector3(0f, 0.03f, 0f),
                    new Vector3(0.215f, 0.06f, 0.215f), Quaternion.identity, Mats.Sauce);
                // chunks floating in it
                Vector3[] chunkPos = {
                    new Vector3(0.045f, 0.058f, 0.02f), new Vector3(-0.04f, 0.056f, 0.045f),
                    new Vector3(-0.030f, 0.058f, -0.045f), new Vector3(0.050f, 0.054f, -0.050f),
                    new Vector3(0f, 0.062f, 0f)
                };
                // Each chunk gets its own tilt from its index, e.g. i = 2 gives Euler(40, 94, 26).
                for (int i = 0; i < chunkPos.Length; i++)
                    Part(model, PrimitiveType.Cube, chunkPos[i], Vector3.one * 0.042f,
                        Quaternion.Euler(20f * i, 47f * i, 13f * i), Mats.Chunk);
                // green herb leaves on top
                Part(model, PrimitiveType.Sphere, new Vector3(0.015f, 0.064f, 0.05f),
                    new Vector3(0.03f, 0.006f, 0.018f), Quaternion.Euler(0f, 30f, 0f), Mats.Herb);
                Part(model, PrimitiveType.Sphere, new Vector3(-0.055f, 0.06f, 0f),
                    new Vector3(0.028f, 0.006f, 0.016f), Quaternion.Euler(0f, 110f, 0f), Mats.Herb);
                Part(model, PrimitiveType.Sphere, new Vector3(0.02f, 0.064f, -0.03f),
                    new Vector3(0.026f, 0.006f, 0.016f), Quaternion.Euler(0f, 200f, 0f), Mats.Herb);

                // Picks the first renderer under Model, which is the bowl cylinder because it was
                // added first.
                mainObjectRenderer = model.GetComponentInChildren<MeshRenderer>();
            }
            catch (Exception ex)
            {
                // Parts created before the exception stay in place, so a failure can leave a
                // partial model.
                Plugin.Log.LogError("Failed to build tikka masala model: " + ex);
            }
        }

        /// <summary>
        /// Makes one visual-only piece: the primitive's own collider is removed so only the
        /// prefab's BoxCollider takes part in physics and grabbing. Assigning sharedMaterial reuses
        /// the cached Mats instance instead of cloning it per renderer.
        /// </summary>
        static void Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale,
            Quaternion rot, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            Collider col = go.GetComponent<Collider>();
            // DestroyImmediate removes the collider right away instead of at the end of the frame.
            if (col != null) UnityEngine.Object.DestroyImmediate(col);
            go.layer = 6;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localRotation = rot;
            go.transform.localScale = scale;
            go.GetComponent<MeshRenderer>().sharedMaterial = mat;
        }

        // No asset bundles, so borrow grab/drop sounds from another one-handed item.
        void BorrowVanillaSounds()
        {
            try
            {
                Item props = itemProperties;
                // The Item asset is shared by all bowls, so once one bowl has copied the sounds,
                // later bowls return here.
                if (props == null || props.grabSFX != null) return;
                if (StartOfRound.Instance == null) return;
                foreach (Item other in StartOfRound.Instance.allItemsList.itemsList)
                {
                    if (other == null || other == props) continue;
                    // Takes the first one-handed item that has both grab and drop sounds; its
                    // pocket sound is copied even if that one is null.
                    if (other.twoHanded || other.grabSFX == null || other.dropSFX == null) continue;
                    props.grabSFX = other.grabSFX;
                    props.dropSFX = other.dropSFX;
                    props.pocketSFX = other.pocketSFX;
                    break;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }

    /// <summary>
    /// Each property builds its material once and caches it. Unity's != null check also rebuilds
    /// the material if the cached one has been destroyed.
    /// </summary>
    internal static class Mats
    {
        static Material bowl;
        static Material sauce;
        static Material chunk;
        static Material herb;

        internal static Material Bowl { get { return bowl != null ? bowl : (bowl = Make(new Color(0.93f, 0.93f, 0.9f), 0.7f)); } }
        internal static Material Sauce { get { return sauce != null ? sauce : (sauce = Make(new Color(0.86f, 0.33f, 0.06f), 0.75f)); } }
        internal static Material Chunk { get { return chunk != null ? chunk : (chunk = Make(new Color(0.78f, 0.5f, 0.24f), 0.4f)); } }
        internal static Material Herb { get { return herb != null ? herb : (herb = Make(new Color(0.16f, 0.5f, 0.12f), 0.3f)); } }

        /// <summary>
        /// Prefers HDRP/Lit. Otherwise it copies the material of any MeshRenderer in the scene and
        /// clears its texture maps so only the tint shows. With no renderer at all, it falls back
        /// to Standard.
        /// </summary>
        static Material Make(Color color, float smoothness)
        {
            Material m = null;
            Shader shader = Shader.Find("HDRP/Lit");
            if (shader != null)
            {
                m = new Material(shader);
            }
            else
            {
                // The game uses HDRP; borrow a material from an
                // existing renderer so the rendering pipeline matches.
                MeshRenderer donor = UnityEngine.Object.FindObjectOfType<MeshRenderer>();
                if (donor != null && donor.sharedMaterial != null)
                {
                    m = new Material(donor.sharedMaterial);
                    if (m.HasProperty("_BaseColorMap")) m.SetTexture("_BaseColorMap", null);
                    if (m.HasProperty("_MainTex")) m.SetTexture("_MainTex", null);
                    if (m.HasProperty("_NormalMap")) m.SetTexture("_NormalMap", null);
                }
                else
                {
                    m = new Material(Shader.Find("Standard"));
                }
                Plugin.Log.LogWarning("HDRP/Lit shader not found, using fallback material.");
            }
            m.name = "TikkaMasalaMat";
            // Both colour property names are set, so the tint applies whichever shader family was
            // picked.
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", color);
            if (m.HasProperty("_Color")) m.SetColor("_Color", color);
            if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smoothness);
            if (m.HasProperty("_Metallic")) m.SetFloat("_Metallic", 0f);
            // Keeps the cached materials from being unloaded as unused assets while the static
            // fields still point to them.
            m.hideFlags = HideFlags.DontUnloadUnusedAsset;
            return m;
        }
    }
}
