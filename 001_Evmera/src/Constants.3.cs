/*
 * Constants and settings-backed values for the checks, units, managers and debug display. Most
 * properties read Session.Settings on every access and cast to float, so changed settings apply at
 * the next read without caching. OverlapCheck also chooses VR or AR/mobile thresholds by the SDK
 * mode, and computes one value once from the main camera.
 */
using UnityEngine;

namespace Evmera
{
	public static partial class Constants
	{
		/// <summary>
		/// Values shared by the check classes, such as buffer names, strides, stencil masks and the
		/// points per target.
		/// </summary>
		public static class BaseCheck
		{
			public const int DEPTH_STENCIL_BUFFER_INDEX = 24;

			/// <summary>
			/// Used both as compute kernel index 0 and, plus one, as the length of bufferIn.
			/// </summary>
			public const int DEFAULT_BUFFER_INDEX = 0;

			/// <summary>
			/// Passed as the width and height of a temporary texture, where -1 means camera-sized.
			/// </summary>
			public const int DEFAULT_RT_SIZE_VALUE = -1;

			/// <summary>
			/// These names must equal the buffer and texture names declared in the compute shaders,
			/// or the bindings find nothing.
			/// </summary>
			public const string COMPUTE_OUT_BUFFER_NAME = "bufferOut";

			public const string COMPUTE_IN_BUFFER_NAME = "bufferIn";

			public const string COMPUTE_LOCAL_BUFFER_NAME = "bufferLocal";

			public const string COMPUTE_WORLD_BUFFER_NAME = "bufferWorld";

			public const string COMPUTE_SHADER_LOCAL_RT_NAME = "textureLocal";

			public const string COMPUTE_SHADER_WORLD_RT_NAME = "textureWorld";

			public const string TEMP_RT_1_NAME = "_Temp1";

			public const string TEMP_RT_2_NAME = "_Temp2";

			public const string BEFORE_FORWARD_ALPHA_RT_NAME = "_BeforeForwardAlphaTexture";

			public const string AFTER_FORWARD_ALPHA_RT_NAME = "_AfterForwardAlphaTexture";

			public const string WRITE_MASK_PROPERTY_NAME = "_StencilWriteMaskID";

			public const string GRAY_FACTOR_PROPERTY_NAME = "_GrayFactor";

			public const float DEFAULT_WRITE_MASK_ID = 0;

			/// <summary>
			/// 128 sets only the top bit of the 8-bit stencil value. The default of 0 clears it
			/// again.
			/// </summary>
			public const float WRITE_MASK_ID = 128;

			/// <summary>
			/// Strides in bytes: one float is 4, and a Vector3 of three floats is 12.
			/// </summary>
			public const int FLOAT_SIZE = 4;

			public const int VECTOR3_SIZE = 12;

			public static readonly Vector2 HALF_V2_ONE = Vector2.one * 0.5f;

			/// <summary>
			/// Multiplies the target count when bufferWorld is sized. The CHECKPOINTS_ indices
			/// below fall within these 9 points.
			/// </summary>
			public const int PER_ITEM_CHECK_POINTS_COUNT = 9;
		}

		public static class Unit
		{
			public const string FULL_UNIT_SHADER_PATH = "Assets/evmera/Resources/Shaders/AdShader.shader";

			public const string UNIT_SHADER_PATH = "Shaders/AdShader";

			public const string PLAY_BUTTON_PATH = "Textures/play";

			public const string UNIT_NAME_FORMATER = "AdUnit_{0}";

			/// <summary>
			/// Read live from the session settings, with no default if the settings are not loaded.
			/// </summary>
			public static float MAX_ANGLE_FOR_CLICK
			{
				get
				{
					return (float)Session.Settings.maxAngleForClick;
				}
			}

			public static float TIMEOUT_DURATION
			{
				get
				{
					return (float)Session.Settings.timeoutDuration;
				}
			}

			public static float SCALE_OF_PLAY_BUTTON
			{
				get
				{
					return (float)Session.Settings.playButtonScale;
				}
			}
		}

		public static class UnitHtmlBehaviour
		{
			public static readonly Vector2 BOX_TEXTURE_SIZE = new Vector2(300, 250);

			public static readonly Vector2 PORTRAIT_TEXTURE_SIZE = new Vector2(300, 600);

			public static readonly Vector2 LANDSCAPE_TEXTURE_SIZE = new Vector2(970, 250);

			/// <summary>
			/// All three Ratio values are handled. Only a cast outside the enum reaches the throw.
			/// </summary>
			public static Vector2 GetSize(Ratio ratio)
			{
				switch (ratio)
				{
					case Ratio.Box:
						return BOX_TEXTURE_SIZE;
					case Ratio.Landscape:
						return LANDSCAPE_TEXTURE_SIZE;
					case Ratio.Portrait:
						return PORTRAIT_TEXTURE_SIZE;
				}

				throw new System.NotImplementedException();
			}
		}

		public static class OverlapCheck
		{
			/// <summary>
			/// Pi, the largest field of view in radians.
			/// </summary>
			public const float MAXIMUM_FOV = Mathf.PI;
			/// <summary>
			/// This is the solid angle of a cone with half-angle fov/2, because sin(90-x) equals
			/// cos x. A 60 degree field gives 2*pi*(1-sin 60) ≈ 0.842 steradians. It is computed
			/// once, on first use of OverlapCheck, so Camera.main must exist then and later changes
			/// to the field of view are ignored.
			/// </summary>
			public static readonly float HEADSET_FOV_AREA = Mathf.PI * 2 * (1 - Mathf.Sin(Mathf.Deg2Rad * (90 - Camera.main.fieldOfView / 2)));

			public static float MINIMAL_OVERLAP_AREA_VR
			{
				get
				{
					return (float)Session.Settings.vrMinimalOverlapArea;
				}
			}

			public static float MAXIMUM_OVERLAP_AREA_VR
			{
				get
				{
					return (float)Session.Settings.vrMaximumOverlapArea;
				}
			}

			public static float MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE_VR
			{
				get
				{
					return (float)Session.Settings.vrMaxMinOverlapDifference;
				}
			}

			public static float MINIMAL_OVERLAP_AREA_AR_MOBILE
			{
				get
				{
					return (float)Session.Settings.arMinimalOverlapArea;
				}
			}

			public static float MAXIMUM_OVERLAP_AREA_AR_MOBILE
			{
				get
				{
					return (float)Session.Settings.arMaximumOverlapArea;
				}
			}

			public static float MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE_AR_MOBILE
			{
				get
				{
					return (float)Session.Settings.arMaxMinOverlapDifference;
				}
			}

			/// <summary>
			/// VR uses the VR setting. AR, Mobile and Undefined all use the AR/mobile setting. The
			/// next two properties choose the same way.
			/// </summary>
			public static float MINIMAL_OVERLAP_AREA
			{
				get
				{
					if (Mode.mode == SDKMode.VR)
					{
						return Constants.OverlapCheck.MINIMAL_OVERLAP_AREA_VR;
					}
					return Constants.OverlapCheck.MINIMAL_OVERLAP_AREA_AR_MOBILE;
				}
			}

			public static float MAXIMUM_OVERLAP_AREA
			{
				get
				{
					if (Mode.mode == SDKMode.VR)
					{
						return Constants.OverlapCheck.MAXIMUM_OVERLAP_AREA_VR;
					}
					return Constants.OverlapCheck.MAXIMUM_OVERLAP_AREA_AR_MOBILE;
				}
			}

			public static float MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE
			{
				get
				{
					if (Mode.mode == SDKMode.VR)
					{
						return Constants.OverlapCheck.MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE_VR;
					}
					return Constants.OverlapCheck.MAXIMUM_MINIMAL_OVERLAP_DIFFERENCE_AR_MOBILE;
				}
			}

			public static float LOCAL_POINT_SCALE
			{
				get
				{
					return (float)Session.Settings.localPointsScale;
				}
			}

			public static float MINIMAL_VISIBILITY
			{
				get
				{
					return (float)Session.Settings.minimalVisibility;
				}
			}

			public static float DURATION_BEST_CASE
			{
				get
				{
					return (float)Session.Settings.durationBestCase;
				}
			}

			public static float DURATION_WORST_CASE
			{
				get
				{
					return (float)Session.Settings.durationWorstCase;
				}
			}

			public static float DURATION_FACTOR
			{
				get
				{
					return (float)Session.Settings.durationFactor;
				}
			}

			public static float HUMAN_FOV
			{
				get
				{
					return (float)Session.Settings.humanFov;
				}
			}

			public static float DEFAULT_VISIBILITY_FACTOR
			{
				get
				{
					return (float)Session.Settings.defaultVisibilityFactor;
				}
			}

			public static float DEFAULT_OCCLUDING_FACTOR
			{
				get
				{
					return (float)Session.Settings.defaultOccludingFactor;
				}
			}

			public static float UPDATE_CANVAS_INTERVAL
			{
				get
				{
					return (float)Session.Settings.updateCanvasInterval;
				}
			}

			public static float UPPER_BOUND
			{
				get
				{
					return (float)Session.Settings.upperBound;
				}
			}

			public static float LOWER_BOUND
			{
				get
				{
					return (float)Session.Settings.lowerBound;
				}
			}

			public static float ANGLE_SPAN
			{
				get
				{
					return (float)Session.Settings.angleSpan;
				}
			}

			/// <summary>
			/// Read as row*11+column over the 121 vertices, these are columns 0, 5 and 10 of the
			/// first and last rows.
			/// </summary>
			public static readonly int[] CALCULATE_AREA_POINTS = new int[]
			{
				 0,
				 5,
				 10,
				 110,
				 115,
				 120
			};

			public static readonly int[,] MESH_VERTEX_INDEX = new int[,]
			{
				{ 6, 7, 3 },
				{ 8, 4, 7 },
				{ 0, 3, 4 },
				{ 2, 1, 5 }
			};

			public static readonly int[] MESH_VERTEX_QUAD_INDEX = new int[]
			{
				4, 5, 1, 4
            };

			public const int VERTEX_OFFSET_FROM_MID = 3;

			/// <summary>
			/// Indices go up by 2 within a row and by 22 between rows.
			/// </summary>
			public const int BOTTOM_LEFT = 36;
			public const int BOTTOM_MID = 38;
			public const int BOTTOM_RIGHT = 40;

			public const int MID_LEFT = 58;
			public const int MID_MID = 60;
			public const int MID_RIGHT = 62;

			public const int TOP_LEFT = 80;
			public const int TOP_MID = 82;
			public const int TOP_RIGHT = 84;

			/// <summary>
			/// Positions within each target's block of 9 check points, in bufferWorld order.
			/// </summary>
			public const int CHECKPOINTS_BOTTOM_LEFT = 0;
			public const int CHECKPOINTS_BOTTOM_RIGHT = 2;
			public const int CHECKPOINTS_MID = 4;
			public const int CHECKPOINTS_TOP_LEFT = 6;
			public const int CHECKPOINTS_TOP_RIGHT = 8;

			public const int UI_CHECK_DEPTH = 5;

			public const float NORMAL_CHECK_MAX_ANGLE = 180f;
			public const float NORMAL_CHECK_ANGLE_WITHOUT_BEND = 90f;
			public const float NORMAL_CHECK_COEF = 5;
			public const float NORMAL_CHECK_MIN_ANGLE_COEF_FOR_MAX_BEND = 0.35f;
		}

		/// <summary>
		/// Thresholds and timing read live from settings. The visible-points minimum is returned
		/// without a cast, as an int.
		/// </summary>
		public static class ResultsManager
		{
			public static float VISIBILITY_CHECK_INTERVAL
			{
				get
				{
					return (float)Session.Settings.visibilityCheckInterval;
				}
			}

			public static int MINIMUM_ALLOWED_VISIBLE_POINTS
			{
				get
				{
					return Session.Settings.minimumAllowedVisiblePoints;
				}
			}

			public static float MINIMUM_ALLOWED_BLOCKING_OPACITY
			{
				get
				{
					return (float)Session.Settings.minimumAllowedBlockingOpacity;
				}
			}

			public static float IMPRESSION_DURATION
			{
				get
				{
					return (float)Session.Settings.impressionDuration;
				}
			}

			public static float MINIMUM_LIGHT_FACTOR
			{
				get
				{
					return (float)Session.Settings.minimumLightFactor;
				}
			}

			public static float MAXIMUM_LIGHT_FACTOR
			{
				get
				{
					return (float)Session.Settings.maximumLightFactor;
				}
			}
		}

		public static class ChecksManager
		{
			public const string EVMERA_CAMERA_NAME = "EvmeraCamera";

			/// <summary>
			/// Reads the same setting as ResultsManager.VISIBILITY_CHECK_INTERVAL, so the two
			/// always agree.
			/// </summary>
			public static float VISIBILITY_CHECK_INTERVAL
			{
				get
				{
					return (float)Session.Settings.visibilityCheckInterval;
				}
			}

			public static float OVERLAP_CHECK_INTERVAL
			{
				get
				{
					return (float)Session.Settings.overlapCheckInterval;
				}
			}
		}

		public static class AssetsManager
		{
			// Used for loading from Editor
			public const string ASSETS_RESOURCES_FOLDER_PATH = "Assets/evmera/Resources/";
		}

		public static class DebugMode
		{
			public const float TINT_DURATION = 1f;
			public const float GREEN_HUE_VALUE = 0.33f;
			public const float RED_HUE_VALUE = 0f;
			public const float LIGHTNESS = 1f;
		}

		public static class VisibilityCheck
		{
			/// <summary>
			/// Each short path below is its FULL_ counterpart without the Assets/evmera/Resources/
			/// prefix and the file extension.
			/// </summary>
			public const string FULL_BLIT_SHADER_PATH = "Assets/evmera/Resources/Shaders/VisibilityCheckStencilShader.shader";
			public const string FULL_COMPUTE_SHADER_PATH = "Assets/evmera/Resources/ComputeShaders/VisibilityCheckCS.compute";
			public const string COMPUTE_SHADER_EXTRACT_IMAGE_DATA_PATH = "ComputeShaders/ExtractImageData";

			public const string BLIT_SHADER_PATH = "Shaders/VisibilityCheckStencilShader";
			public const string COMPUTE_SHADER_PATH = "ComputeShaders/VisibilityCheckCS";

			/// <summary>
			/// The four floats are, in order, visible points, blocking-opacity points, opacity sum
			/// and grayscale sum.
			/// </summary>
			public const int ITEM_RESULTS_BUFFER_LENGTH = 4;

			/// <summary>
			/// A layer bit mask with only bit 5 set, which is 32.
			/// </summary>
			public const int LIGHT_CHECK_LAYER = 1 << 5;

			public const string LIGHT_CHECK_RENDER_TEXTURE_NAME = "lightTexture";

			/// <summary>
			/// Targets use queue 0 during a check. 2449 is restored afterwards, one below Unity's
			/// AlphaTest queue of 2450.
			/// </summary>
			public const int RENDER_QUEUE = 0;

			public const int DEFAULT_RENDER_QUEUE = 2449;
		}
	}
}
