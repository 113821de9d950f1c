/*
 * Builds Unity materials from parsed MTL material descriptions. PerformLoadShader picks an
 * illumination model from the material, a forced model or a fallback, maps it to a shader name
 * with GetShaderNameForIllumModel, and loads that shader from Resources under Shaders/.
 * PerformGenerateMaterial wraps the shader in a new Material, and ApplyInfoToMaterial copies the
 * MTL textures, colours and scalars onto whichever matching properties the shader declares. A null
 * result means no shader could be resolved.
 */
using System;
using UnityEngine;
using belmevel;
using eldalio.Misc.Obj;

namespace belmevel.Internal {
    public class MaterialHelper : IMaterialHelper
    {
        /// <summary>
        /// Prefix joined with the shader name to form the Resources path, e.g.
        /// "Shaders/mtl_1_diffuse".
        /// </summary>
        private static readonly string ResourcesPathBase = "Shaders/";

        public MaterialHelper()
        {
        }

        public Shader LoadShader(IObjMtl forMtl) {
            return this.PerformLoadShader(forMtl);
        }

        public Material GenerateMaterial(IObjMtl forMtl) {
            return this.PerformGenerateMaterial(forMtl);
        }

        public Material GenerateMaterial(IObjMtl forMtl, IlluminationModel? forcedModel, IlluminationModel? fallbackModel) {
            return this.PerformGenerateMaterial(forMtl, forcedModel, fallbackModel);
        }

       /// <summary>
       /// Each value is written only when the shader declares a property named after the MTL
       /// keyword, so a shader can take any subset and missing properties are skipped. Both
       /// arguments are dereferenced and must be non-null; PerformGenerateMaterial calls this only
       /// when forMtl is non-null.
       /// </summary>
       public static void ApplyInfoToMaterial(IObjMtl info, Material mat) {
            if (mat.HasProperty("map_Ka"))
            {
                mat.SetTexture("map_Ka", info.AmbientTex);
            }

            if (mat.HasProperty("map_Kd"))
            {
                mat.SetTexture("map_Kd", info.DiffuseTex);
            }

            if (mat.HasProperty("map_Ks"))
            {
                mat.SetTexture("map_Ks", info.SpecTex);
            }

            if (mat.HasProperty("map_Ns"))
            {
                mat.SetTexture("map_Ns", info.ShininessTex);
            }

            if (mat.HasProperty("map_d"))
            {
                mat.SetTexture("map_d", info.TransparencyTex);
            }

            if (mat.HasProperty("disp"))
            {
                mat.SetTexture("disp", info.DisplacementTex);
            }

            if (mat.HasProperty("decal"))
            {
                mat.SetTexture("decal", info.DecalTex);
            }

            if (mat.HasProperty("bump"))
            {
                mat.SetTexture("bump", info.BumpTex);
            }

            if (mat.HasProperty("Ka"))
            {
                mat.SetColor("Ka", info.AmbientColor);
            }

            if (mat.HasProperty("Kd"))
            {
                mat.SetColor("Kd", info.DiffuseColor);
            }

            if (mat.HasProperty("Ks"))
            {
                mat.SetColor("Ks", info.SpecColor);
            }

            if (mat.HasProperty("Tf"))
            {
                mat.SetColor("Tf", info.TransmissionFilter);
            }

            if (mat.HasProperty("Tr"))
            {
                mat.SetFloat("Tr", info.Transparency);
            }

            if (mat.HasProperty("d"))
            {
                mat.SetFloat("d", info.Dissolve);
            }

            if (mat.HasProperty("Ns"))
            {
                mat.SetFloat("Ns", info.Shininess);
            }

            if (mat.HasProperty("Ni"))
            {
                mat.SetFloat("Ni", info.OpticalDensity);
            }

            // When the material has transparency but the shader has no Tr or d property, the
            // transparency goes into the alpha of Kd, or Ka if there is no Kd, overwriting the
            // colour set above. With neither property nothing is written. Example: DiffuseColor
            // (1,0,0,1) with Transparency 0.4 sets Kd to (1,0,0,0.4).
            if (info.HasTransparency && !mat.HasProperty("Tr") && !mat.HasProperty("d"))
            {
                // NOTE: No transparency specifier, so use whatever is in the Kd or Ka instead
                string colorName;
                Color colorVal;

                if (mat.HasProperty("Kd"))
                {
                    colorName = "Kd";
                    colorVal = info.DiffuseColor;
                }
                else if (mat.HasProperty("Ka"))
                {
                    colorName = "Ka";
                    colorVal = info.AmbientColor;
                }
                else
                {
                    // NOTE: no way to create a void...
                    colorName = null;
                    colorVal = new Color();
                }

                if (colorName != null)
                {
                    colorVal.a = info.Transparency;
                    mat.SetColor(colorName, colorVal);
                }
            }



        }

        /// <summary>
        /// Returns null when no shader resolves. Properties are applied only when forMtl is
        /// present, so a forced or fallback model alone yields a material with the shader's
        /// defaults.
        /// </summary>
        private Material PerformGenerateMaterial(IObjMtl forMtl, IlluminationModel? forcedModel = null, IlluminationModel? fallbackModel = null) {
            Shader matShader = this.PerformLoadShader(forMtl, forcedModel, fallbackModel);
            if (matShader == null)
            {
                return null;
            }

            Material resultMat = new Material(matShader);
            if (forMtl != null)
            {
                MaterialHelper.ApplyInfoToMaterial(forMtl, resultMat);
            }
            return resultMat;
        }

        private Shader PerformLoadShader(IObjMtl forMtl, IlluminationModel? forcedModel = null, IlluminationModel? fallbackModel = null)
        {
            if (forMtl == null && !forcedModel.HasValue && !fallbackModel.HasValue)
            {
                // NOTE: Everything is empty!
                return null;
            }

            IlluminationModel? theModel = null;
            // Transparent variants are chosen only when the material declares transparency and its
            // value is below 1; a value of 1 or more keeps the opaque shader.
            bool matHasTransparency = (forMtl != null && forMtl.HasTransparency) ? forMtl.Transparency < 1f : false;
            // A forced model always wins. Without one, the material's own Illum is used, and the
            // fallback becomes the primary model only when there is neither a material nor a
            // forced model.
            if (forMtl != null && !forcedModel.HasValue)
            {
                if (forMtl.Illum == IlluminationModel.HighlightOn)
                {
                    // Specular is wanted when there is a shininess texture, or, without one, a
                    // declared non-zero shininess. Example: Illum HighlightOn with no texture and
                    // Shininess 0 becomes ColorOn_AmbientOn, loading "mtl_1_diffuse", or
                    // "mtl_1_diffuse_alpha" when transparent.
                    bool wantsSpecular = (forMtl.ShininessTex != null) ? true : (forMtl.HasShininess) ? forMtl.Shininess != 0 : false;
                    if (!wantsSpecular)
                    {
                        // NOTE: If 3 - Highlight On (for spec) isn't wanted, then downgrade to 2.
                        theModel = IlluminationModel.ColorOn_AmbientOn;
                    }
                }

                if (!theModel.HasValue)
                {
                    theModel = forMtl.Illum;
                }
            }
            else if (forcedModel.HasValue)
            {
                theModel = forcedModel.Value;
            }
            else
            {
                theModel = fallbackModel.Value;
                // Cleared because the fallback has become the primary model, so it is not tried a
                // second time below.
                fallbackModel = null;
            }

            string modelName = this.GetShaderNameForIllumModel(theModel.Value, matHasTransparency);
            // The fallback is consulted only when the chosen model has no shader name, i.e. a
            // model outside the four mapped ones.
            if (String.IsNullOrEmpty(modelName) && fallbackModel.HasValue)
            {
                modelName = this.GetShaderNameForIllumModel(fallbackModel.Value, matHasTransparency);
            }

            if (String.IsNullOrEmpty(modelName))
            {
                return null;
            }

            string resourceName = String.Format("{0}{1}", ResourcesPathBase, modelName);
            // Resources.Load returns null when no shader asset exists at that path, and that null
            // becomes the result.
            return Resources.Load<Shader>(resourceName);
        }

        /// <summary>
        /// Only the three lit and unlit models have _alpha variants. The depth-mask shader ignores
        /// isTransparent, and any other model maps to an empty name.
        /// </summary>
        private string GetShaderNameForIllumModel(IlluminationModel model, bool isTransparent) {
            switch (model)
            {
                case IlluminationModel.ColorOn_AmbientOff:
                    return "mtl_0_unlit" + (isTransparent ? "_alpha" : string.Empty);
                case IlluminationModel.ColorOn_AmbientOn:
                    return "mtl_1_diffuse" + (isTransparent ? "_alpha" : string.Empty);
                case IlluminationModel.HighlightOn:
                    return "mtl_2_spec" + (isTransparent ? "_alpha" : string.Empty);
                case IlluminationModel.Custom_DepthMask:
                    return "mtl_c_depthmask";
                default:
                    return string.Empty;
            }
		}
	}
}
