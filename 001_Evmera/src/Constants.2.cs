/*
 * Ids, aspect ratios and texture paths for the three unit layouts, and geometry constants for the
 * unit mesh. The landscape values come from properties that choose between the mobile and AR/VR
 * constants by the current SDK mode.
 */
using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		public static class UnitMode
		{
			public const int BOX_ID = 1;

			public const int PORTRAIT_ID = 2;

			public const int LANDSCAPE_ID_AR_VR = 3;

			public const int LANDSCAPE_ID_MOBILE = 4;

			public const float LANDSCAPE_RATIO_AR_VR = 1.77f;

			public const string LANDSCAPE_TEXTURE_AR_VR = "Textures/evmeraLandscape";

			public const string LANDSCAPE_TEXTURE_MOBILE = "Textures/evmeraWLandscape";

			public const float LANDSCAPE_RATIO_MOBILE = 3.88f;

			public const float PORTRAIT_RATIO = 0.5f;

			public const float BOX_RATIO = 1.2f;

			public const string PORTRAIT_TEXTURE = "Textures/evmeraPortrait";

			public const string BOX_TEXTURE = "Textures/evmeraBox";

			public const float MINIMUM_SCALE = 0.0001f;

			/// <summary>
			/// Mobile gives 4. AR, VR and Undefined all give 3.
			/// </summary>
			public static int LANDSCAPE_ID
			{
				get
				{
					if (Mode.mode == SDKMode.Mobile)
					{
						return LANDSCAPE_ID_MOBILE;
					}

					return LANDSCAPE_ID_AR_VR;
				}
			}

			/// <summary>
			/// Mobile gives 3.88. Every other mode gives 1.77.
			/// </summary>
			public static float LANDSCAPE_RATIO
			{
				get
				{
					if (Mode.mode == SDKMode.Mobile)
					{
						return LANDSCAPE_RATIO_MOBILE;
					}

					return LANDSCAPE_RATIO_AR_VR;
				}
			}

			public static string LANDSCAPE_TEXTURE
			{
				get
				{
					if (Mode.mode == SDKMode.Mobile)
					{
						return LANDSCAPE_TEXTURE_MOBILE;
					}

					return LANDSCAPE_TEXTURE_AR_VR;
				}
			}
		}

		public static class UnitMesh
		{
			public const string UNIT_MESH_NAME = "Meshes/UnitMesh";

			/// <summary>
			/// The corners of a unit quad centred on the origin, with z left at 0.
			/// </summary>
			public static readonly Vector3 TOP_LEFT_CORNER = new Vector3(-0.5f, 0.5f);

			public static readonly Vector3 TOP_RIGHT_CORNER = new Vector3(0.5f, 0.5f);

			public static readonly Vector3 BOTTOM_LEFT_CORNER = new Vector3(-0.5f, -0.5f);

			public static readonly Vector3 BOTTOM_RIGHT_CORNER = new Vector3(0.5f, -0.5f);

			/// <summary>
			/// Three halves of pi radians, which is 270 degrees.
			/// </summary>
			public const float MID_ANGLE = Mathf.PI * 3 / 2;

			/// <summary>
			/// Minus one thousandth of a unit.
			/// </summary>
			public const float Z_OFFSET = -1 / 1000.0f;

			public const int QUAD_SIZE = 4;

			public const int SQUARE_VERTS_COUNT = 6;

			public const float MID_OFFSET = 0.5f;

			/// <summary>
			/// The values agree with each other: 11 is 10+1, 121 is 11*11, and 0.1 is 1/10.
			/// </summary>
			public const int SIZE = 10;

			public const int VERTEX_SIZE = 11;

			public const float ITERATION_SEGMENT = 0.1f;

			public const int PER_SIDE_VERTEX_COUNT = 121;

			public const float EDGE_LENGTH = 0.1f;
		}
	}
}
