/*
 * Draws an aiming beam and a small sphere reticle at the hit point, both under one root object
 * that persists across scene loads. EnsureObjects builds the root, LineRenderer and sphere lazily,
 * so UpdateLaser works even if Initialize never ran, and it rebuilds everything after Destroy.
 * UpdateLaser takes the result of a raycast plus target flags, picks a colour, places the beam's
 * two endpoints and moves or hides the dot.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace PhysicsRemover
{
    public static class LaserVisualizer
    {
        /// <summary>
        /// The root owns both visual objects. The other fields are cached references into it and
        /// are cleared together in Destroy.
        /// </summary>
        private static GameObject? _laserRoot;
        private static LineRenderer? _lineRenderer;
        private static GameObject? _targetDot;
        private static MeshRenderer? _dotRenderer;
        private static Material? _dotMaterial;

        public static void Initialize()
        {
            EnsureObjects();
        }

        private static void EnsureObjects()
        {
            // Only the root is checked, so the objects are created once and again only after
            // Destroy nulls the root.
            if (_laserRoot == null)
            {
                _laserRoot = new GameObject("PhysicsRemover_LaserRoot");
                // Keeps the beam alive across scene loads so it is not rebuilt for each level.
                Object.DontDestroyOnLoad(_laserRoot);

                // Setup LineRenderer
                _lineRenderer = _laserRoot.AddComponent<LineRenderer>();
                _lineRenderer.startWidth = 0.005f;
                _lineRenderer.endWidth = 0.002f;
                // Index 0 is the origin; index 1 is the hit point or the far end, both set in
                // UpdateLaser.
                _lineRenderer.positionCount = 2;
                _lineRenderer.useWorldSpace = true;

                // The beam's cyan material is overridden each update through the renderer's start
                // and end colours.
                _lineRenderer.material = ShaderHelper.CreateMaterial(Color.cyan, true, 2.5f)!;

                // Setup reticle/ball at target
                _targetDot = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                _targetDot.name = "PhysicsRemover_TargetDot";
                _targetDot.transform.SetParent(_laserRoot.transform);

                // Remove collider so we don't accidentally hit it with raycasts!
                Collider col = _targetDot.GetComponent<Collider>();
                // Removing the collider means later raycasts cannot hit the reticle itself.
                if (col != null) Object.Destroy(col);

                _dotRenderer = _targetDot.GetComponent<MeshRenderer>();
                // The dot keeps its own material reference so UpdateLaser can recolour it on each
                // call.
                _dotMaterial = ShaderHelper.CreateMaterial(Color.cyan, true, 3f);
                _dotRenderer.material = _dotMaterial!;

                // Unity's default sphere has a diameter of 1, so this gives a reticle 0.045 units
                // across.
                _targetDot.transform.localScale = Vector3.one * 0.045f; // Tiny reticle/ball
                // Both parts start hidden until UpdateLaser has something to show.
                _targetDot.SetActive(false);
                _lineRenderer.enabled = false;
            }
        }

        public static void UpdateLaser(Vector3 origin, Vector3 direction, bool hasHit, RaycastHit hit, bool isFloorProtected, bool isMapObject, bool isAlreadyFrozen)
        {
            // When either preference is off, the visuals are hidden rather than destroyed, so
            // switching back on reuses them.
            if (!ModConfig.LaserAimingEnabled.Value || !ModConfig.Enabled.Value)
            {
                Hide();
                return;
            }

            EnsureObjects();

            // Guards against object creation having failed.
            if (_lineRenderer == null || _targetDot == null) return;

            // Color coding
            Color laserColor;
            // Colours are checked in priority order: no hit, protected floor, already frozen, map
            // object, then freezable prop. For example, a protected floor that is also map
            // geometry shows red, because that branch is tested first.
            if (!hasHit)
            {
                laserColor = new Color(0.2f, 0.5f, 1f, 0.4f); // Soft blue if nothing hit
            }
            else if (isFloorProtected)
            {
                laserColor = Color.red; // Protected floor
            }
            else if (isAlreadyFrozen)
            {
                laserColor = new Color(1f, 0.85f, 0.2f); // Soft yellow for already frozen
            }
            else if (isMapObject)
            {
                laserColor = new Color(0.35f, 0.7f, 1f); // Light blue for environment
            }
            else
            {
                laserColor = new Color(0.15f, 0.95f, 1f); // Cyan for freezable props
            }

            _lineRenderer.enabled = true;
            _lineRenderer.startColor = laserColor;
            _lineRenderer.endColor = laserColor;

            _lineRenderer.SetPosition(0, origin);

            if (hasHit)
            {
                _lineRenderer.SetPosition(1, hit.point);

                _targetDot.SetActive(true);
                // Offset tiny amount along surface normal to avoid z-fighting
                _targetDot.transform.position = hit.point + hit.normal * 0.02f;

                // Sets each colour property the shader exposes, since shaders name the base colour
                // either _Color or _BaseColor. Emission is tripled so the dot glows.
                if (_dotMaterial != null)
                {
                    if (_dotMaterial.HasProperty("_Color")) _dotMaterial.SetColor("_Color", laserColor);
                    if (_dotMaterial.HasProperty("_BaseColor")) _dotMaterial.SetColor("_BaseColor", laserColor);
                    if (_dotMaterial.HasProperty("_EmissionColor")) _dotMaterial.SetColor("_EmissionColor", laserColor * 3f);
                }
            }
            else
            {
                // Draw straight beam shooting into the distance
                _lineRenderer.SetPosition(1, origin + direction * 35f);
                _targetDot.SetActive(false);
            }
        }

        public static void Hide()
        {
            if (_lineRenderer != null) _lineRenderer.enabled = false;
            if (_targetDot != null) _targetDot.SetActive(false);
        }

        /// <summary>
        /// After this, the next UpdateLaser call rebuilds everything through EnsureObjects.
        /// </summary>
        public static void Destroy()
        {
            if (_laserRoot != null)
            {
                Object.Destroy(_laserRoot);
                _laserRoot = null;
                _lineRenderer = null;
                _targetDot = null;
                _dotRenderer = null;
                _dotMaterial = null;
            }
        }
    }
}
