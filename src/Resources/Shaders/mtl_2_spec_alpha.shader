// MTL illum 2 (highlight on): as mtl_1_diffuse, with the specular colour and shininess. Its alpha, Kd's (MaterialHelper puts the opacity there), blends it over the scene.
Shader "mtl_2_spec_alpha" {
	Properties {
		Ka ("Ambient Colour", Color) = (0,0,0,1)
		Kd ("Diffuse Colour", Color) = (1,1,1,1)
		Ks ("Specular Colour", Color) = (1,1,1,1)
		Ns ("Shininess", Float) = 0
		map_Kd ("Diffuse Texture", 2D) = "white" {}
	}
	SubShader {
		Tags { "Queue"="Transparent" "RenderType"="Transparent" }
		Blend SrcAlpha OneMinusSrcAlpha
		ZWrite Off
		Pass {
			Material { Diffuse [Kd] Ambient [Ka] Specular [Ks] Shininess [Ns] }
			Lighting On
			SeparateSpecular On
			SetTexture [map_Kd] { combine texture * primary DOUBLE }
		}
	}
}
