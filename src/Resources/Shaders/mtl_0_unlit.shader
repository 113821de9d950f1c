// MTL illum 0 (colour on, ambient off): the diffuse map tinted by the diffuse colour, unlit.
Shader "mtl_0_unlit" {
	Properties {
		Kd ("Diffuse Colour", Color) = (1,1,1,1)
		map_Kd ("Diffuse Texture", 2D) = "white" {}
	}
	SubShader {
		Pass {
			SetTexture [map_Kd] { constantColor [Kd] combine texture * constant }
		}
	}
}
