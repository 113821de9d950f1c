/*
 * Builds Unity shaders and materials from an IObjMtl; one overload also takes optional forced and
 * fallback illumination models.
 */
using UnityEngine;

using eldalio.Misc.Obj;

namespace belmevel.Internal
{
    public interface IMaterialHelper
    {
        Shader LoadShader(IObjMtl forMtl);
        Material GenerateMaterial(IObjMtl forMtl);
        Material GenerateMaterial(
            IObjMtl forMtl,
            IlluminationModel? forcedModel,
            IlluminationModel? fallbackModel
        );
    }
}
