// Blitted over the camera target before the alpha pass: the marked ad pixels become white, so what
// the alpha pass draws over them shows as a drop from white.
Shader "Hidden/Evmera/VisibilityCheckStencil"
{
    SubShader
    {
        ZTest Always ZWrite Off Cull Off
        Stencil
        {
            Ref 128
            ReadMask 128
            Comp Equal
        }
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"
            fixed4 frag (v2f_img i) : SV_Target { return fixed4(1, 1, 1, 1); }
            ENDCG
        }
    }
}
