/*
 * Builds a material on the first listed shader that Shader.Find resolves; null comes back when
 * none of the names resolves, so callers must handle it.
 */
using UnityEngine;

namespace PhysicsRemover
{
    public static class ShaderHelper
    {
        // Unlit shaders the game ships, tried in order
        private static readonly string[] UnlitShaderNames = { "Universal Render Pipeline/Unlit", "Unlit/Color" };

        public static Material? CreateMaterial(Color color, bool emissive, float emissionIntensity)
        {
            foreach (string shaderName in UnlitShaderNames)
            {
                Shader? shader = Shader.Find(shaderName);
                if (shader == null) continue;

                var material = new Material(shader);
                // Both colour names are tried, so a shader that has either one still gets the
                // colour.
                if (material.HasProperty("_Color")) material.SetColor("_Color", color);
                if (material.HasProperty("_BaseColor")) material.SetColor("_BaseColor", color);
                // Color times float scales alpha too: (1,0,0,1) at intensity 2 gives (2,0,0,2).
                if (emissive && material.HasProperty("_EmissionColor")) material.SetColor("_EmissionColor", color * emissionIntensity);
                return material;
            }
            return null;
        }
    }
}
