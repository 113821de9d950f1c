// MTL illum "depth mask": writes depth only, hiding what is behind it.
Shader "mtl_c_depthmask" {
	SubShader {
		Pass {
			ColorMask 0
		}
	}
}
