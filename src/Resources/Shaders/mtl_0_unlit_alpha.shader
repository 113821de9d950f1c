// MTL illum 0 (colour on, ambient off): the diffuse map tinted by the diffuse colour, unlit. Its alpha, Kd's (MaterialHelper puts the opacity there), blends it over the scene.
Shader "mtl_0_unlit_alpha" {
	Properties {
		Kd ("Diffuse Colour", Color) = (1,1,1,1)
		map_Kd ("Diffuse Texture", 2D) = "white" {}
	}
	SubShader {
		Tags { "Queue"="Transparent" "RenderType"="Transparent" }
		Blend SrcAlpha OneMinusSrcAlpha
		ZWrite Off
		Pass {
			SetTexture [map_Kd] { constantColor [Kd] combine texture * constant }
		}
	}
}
