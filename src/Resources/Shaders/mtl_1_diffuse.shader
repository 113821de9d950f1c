// MTL illum 1 (colour on, ambient on): the diffuse map lit by the ambient and diffuse colours.
Shader "mtl_1_diffuse" {
	Properties {
		Ka ("Ambient Colour", Color) = (0,0,0,1)
		Kd ("Diffuse Colour", Color) = (1,1,1,1)
		map_Kd ("Diffuse Texture", 2D) = "white" {}
	}
	SubShader {
		Pass {
			Material { Diffuse [Kd] Ambient [Ka] }
			Lighting On
			SetTexture [map_Kd] { combine texture * primary DOUBLE }
		}
	}
}
