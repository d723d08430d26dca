// The ad unit's material: its texture, unlit. The visibility check sets _StencilWriteMaskID to 128 on
// the units it checks, so their pixels are marked in the stencil buffer.
Shader "Evmera/AdShader"
{
    Properties
    {
        _MainTex ("Texture", 2D) = "white" {}
        _StencilWriteMaskID ("Stencil Write Mask", Float) = 0
    }
    SubShader
    {
        Tags { "Queue" = "Geometry+449" "RenderType" = "Opaque" }
        Stencil
        {
            Ref 255
            WriteMask [_StencilWriteMaskID]
            Comp Always
            Pass Replace
        }
        Pass
        {
            CGPROGRAM
            #pragma vertex vert_img
            #pragma fragment frag
            #include "UnityCG.cginc"
            sampler2D _MainTex;
            fixed4 frag (v2f_img i) : SV_Target { return tex2D(_MainTex, i.uv); }
            ENDCG
        }
    }
}
