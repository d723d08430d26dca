/*
 * Runs a GPU visibility check for a set of targets through camera command buffers. BeforeExecute
 * marks each target's material with a stencil write mask and render queue and uploads its check
 * points. The command buffers copy the camera image, draw the stencil shader over it and dispatch
 * a compute kernel that adds up per-target statistics. AfterExecute detaches the buffers and
 * restores the materials. GetResults reads back four floats per target and then releases the
 * buffers. BeforeExecute must run and a frame must render before GetResults, because GetResults
 * reads the compute buffer that BeforeExecute creates.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

using Evmera.Utility;

namespace Evmera.Checks
{
	/// <summary>
	/// Combines the stencil blit material with a compute kernel at index 0. The check's results
	/// come back through computeBuffers[0].
	/// </summary>
	internal sealed class VisibilityCheck : PostEffectCheck
	{
		/// <summary>
		/// Three buffers, one per camera event. They are built once in Init and attached and
		/// detached each check.
		/// </summary>
		private CommandBuffer[] commandBuffers;

		/// <summary>
		/// Draws the full-screen stencil pass in commandBuffers[0].
		/// </summary>
		private Material blitMaterial;

		public VisibilityCheck(Camera camera) : base(camera)
		{
		}

		protected override void Init()
		{
			blitMaterial = new Material(AssetsManager.GetAsset<Shader>(Constants.VisibilityCheck.BLIT_SHADER_PATH));
			computeShader = AssetsManager.GetAsset<ComputeShader>(Constants.VisibilityCheck.COMPUTE_SHADER_PATH);
			computeBuffers = new ComputeBuffer[3];

			commandBuffers = new CommandBuffer[3];

			commandBuffers[0] = new CommandBuffer();
			// One property id names the temporary texture in both buffers 0 and 1, so buffer 1 can
			// release what buffer 0 allocated.
			int tempRTId = Shader.PropertyToID("_Temp");

			// A width and height of -1 asks Unity for a texture the size of the camera's pixel
			// rect.
			commandBuffers[0].GetTemporaryRT(tempRTId, Constants.BaseCheck.DEFAULT_RT_SIZE_VALUE, Constants.BaseCheck.DEFAULT_RT_SIZE_VALUE);

			// The unmodified camera image is saved first, because the next blit overwrites the
			// camera target.
			commandBuffers[0].Blit(BuiltinRenderTextureType.CameraTarget, tempRTId);
			commandBuffers[0].Blit(BuiltinRenderTextureType.None, BuiltinRenderTextureType.CameraTarget, blitMaterial);
			// The saved copy goes to the kernel as its light texture, next to the stencilled
			// camera target that buffer 1 binds.
			commandBuffers[0].SetComputeTextureParam(computeShader, Constants.BaseCheck.DEFAULT_BUFFER_INDEX, Constants.VisibilityCheck.LIGHT_CHECK_RENDER_TEXTURE_NAME, tempRTId);
			// The gray factor stays 0 from this event on; buffer 2 sets it back to 1.
			commandBuffers[0].SetGlobalFloat(Constants.BaseCheck.GRAY_FACTOR_PROPERTY_NAME, 0.0f);

			// Runs after transparent geometry, so the kernel sees the final camera target. It
			// dispatches a single thread group.
			commandBuffers[1] = new CommandBuffer();
			commandBuffers[1].SetComputeTextureParam(computeShader, Constants.BaseCheck.DEFAULT_BUFFER_INDEX, Constants.BaseCheck.COMPUTE_SHADER_WORLD_RT_NAME, BuiltinRenderTextureType.CameraTarget);
			commandBuffers[1].DispatchCompute(computeShader, Constants.BaseCheck.DEFAULT_BUFFER_INDEX, 1, 1, 1);
			// The release comes after the dispatch in the same buffer, because the kernel reads
			// this texture.
			commandBuffers[1].ReleaseTemporaryRT(tempRTId);

			// Sets _GrayFactor back to 1 for the next frame's rendering, after buffer 0 lowered it
			// to 0.
			commandBuffers[2] = new CommandBuffer();
			commandBuffers[2].Blit(BuiltinRenderTextureType.None, BuiltinRenderTextureType.CameraTarget);
			commandBuffers[2].SetGlobalFloat(Constants.BaseCheck.GRAY_FACTOR_PROPERTY_NAME, 1.0f);
		}

		public override void BeforeExecute(TargetsManager.Target[] targets, OverlapResults[] results)
		{
            base.BeforeExecute(targets, results);

			// Points are appended in target order, so bufferWorld entries 9*i to 9*i+8 belong to
			// targets[i].
			List<Vector3> checkPoints = new List<Vector3>();
			for (int i = 0; i < targets.Length; i++)
			{
				// Write mask 128 and render queue 0 let the stencil shader pick out these objects.
				// The sorting order 32767 is the largest a short can hold.
				targets[i].material.SetFloat(Constants.BaseCheck.WRITE_MASK_PROPERTY_NAME, Constants.BaseCheck.WRITE_MASK_ID);
				targets[i].material.renderQueue = Constants.VisibilityCheck.RENDER_QUEUE;
				targets[i].renderer.sortingOrder = short.MaxValue;

				checkPoints.AddRange(results[i].worldPoints);
			}

			int pointsPerItem = Constants.BaseCheck.PER_ITEM_CHECK_POINTS_COUNT;
			/*
				 COMPUTE BUFFER DATA LAYOUT:

				 1 int			bufferIn
				 n					bufferOut	:	order: visiblePointsCount, blockingOpacityPointsCount, blockingOpacitySum, grayscaleDifferenceSum
				 n * 9			bufferWorld
			*/

			int bufferOutLength = targets.Length * Constants.VisibilityCheck.ITEM_RESULTS_BUFFER_LENGTH;
			// For example, 3 targets give bufferOut 3*4 = 12 floats and bufferWorld 3*9 = 27
			// Vector3s. Each results[i] is expected to supply 9 points.
			int bufferWorldLength = targets.Length * pointsPerItem;
			computeBuffers[0] = new ComputeBuffer(bufferOutLength, Constants.BaseCheck.FLOAT_SIZE);
			// DEFAULT_BUFFER_INDEX + 1 = 1, so bufferIn has a single element.
			computeBuffers[1] = new ComputeBuffer(Constants.BaseCheck.DEFAULT_BUFFER_INDEX + 1, Constants.BaseCheck.FLOAT_SIZE);
			computeBuffers[2] = new ComputeBuffer(bufferWorldLength, Constants.BaseCheck.VECTOR3_SIZE);

			float[] outArray = new float[bufferOutLength];
			// bufferIn carries the output length as a float, such as 12 for 3 targets.
			float[] highLightMask = new float[] { bufferOutLength };

			// Uploading a zeroed array makes every count and sum start at 0 before the kernel adds
			// to them.
			computeBuffers[0].SetData(outArray);
			computeBuffers[1].SetData(highLightMask);
			computeBuffers[2].SetData(checkPoints.ToArray());

			computeShader.SetBuffer(Constants.BaseCheck.DEFAULT_BUFFER_INDEX, Constants.BaseCheck.COMPUTE_OUT_BUFFER_NAME, computeBuffers[0]);
			computeShader.SetBuffer(Constants.BaseCheck.DEFAULT_BUFFER_INDEX, Constants.BaseCheck.COMPUTE_IN_BUFFER_NAME, computeBuffers[1]);
			computeShader.SetBuffer(Constants.BaseCheck.DEFAULT_BUFFER_INDEX, Constants.BaseCheck.COMPUTE_WORLD_BUFFER_NAME, computeBuffers[2]);

			// Each buffer is removed at the same event in AfterExecute, so every BeforeExecute
			// needs a matching AfterExecute.
			camera.AddCommandBuffer(CameraEvent.BeforeForwardAlpha, commandBuffers[0]);
			camera.AddCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffers[1]);
			camera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, commandBuffers[2]);
		}

		/// <summary>
		/// Writes the default write mask (0) and render queue (2449) back to each target's material
		/// and detaches the buffers.
		/// </summary>
		public override void AfterExecute()
		{
			for (int i = 0; i < targets.Length; i++)
			{
				targets[i].material.SetFloat(Constants.BaseCheck.WRITE_MASK_PROPERTY_NAME, Constants.BaseCheck.DEFAULT_WRITE_MASK_ID);
				targets[i].material.renderQueue = Constants.VisibilityCheck.DEFAULT_RENDER_QUEUE;
			}

			camera.RemoveCommandBuffer(CameraEvent.BeforeForwardAlpha, commandBuffers[0]);
			camera.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffers[1]);
			camera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, commandBuffers[2]);
		}

		/// <summary>
		/// GetData waits for the GPU copy, then each group of four floats becomes one result in
		/// target order. The out parameter hands back the same target array, so result i belongs to
		/// targets[i].
		/// </summary>
		public VisibilityResults[] GetResults(out TargetsManager.Target[] targets)
		{
			List<VisibilityResults> result = new List<VisibilityResults>();

			int targetResultArrayLength = this.targets.Length * Constants.VisibilityCheck.ITEM_RESULTS_BUFFER_LENGTH;
			float[] resultsArray = new float[targetResultArrayLength];
			computeBuffers[0].GetData(resultsArray);

			// With 2 targets, i takes the values 0 and 4. Indices i to i+3 hold the visible count,
			// blocking count, opacity sum and grayscale sum.
			for (int i = 0; i < targetResultArrayLength; i += Constants.VisibilityCheck.ITEM_RESULTS_BUFFER_LENGTH)
			{
				VisibilityResults visibilityResult = new VisibilityResults();

				// The counts come back as floats, and the cast to int truncates them.
				visibilityResult.visiblePointsCount = (int)resultsArray[i];
				visibilityResult.blockingOpacityPointsCount = (int)resultsArray[i + 1];
				visibilityResult.blockingOpacitySum = resultsArray[i + 2];
				visibilityResult.grayscaleDifferenceSum = resultsArray[i + 3];

				result.Add(visibilityResult);
			}

			// After Release, a new BeforeExecute is needed before results can be read again.
			Release();

			targets = this.targets;
			return result.ToArray();
		}
	}

	/// <summary>
	/// Raw per-target sums from the visibility kernel. Averages are derived from them only in
	/// ToString.
	/// </summary>
	internal class VisibilityResults : IResults
	{
		public float blockingOpacitySum { get; set; }
		public int blockingOpacityPointsCount { get; set; }

		public int visiblePointsCount { get; set; }

		public float grayscaleDifferenceSum { get; set; }

		/// <summary>
		/// For example, a grayscale sum of 4.5 over 9 visible points prints an illumination of 0.5.
		/// </summary>
		public override string ToString()
		{
			// Illumination and blocking opacity fall back to 0 when their count is zero.
			return string.Format("visiblePointsCount: {0}, blockingOpacityPointsCount: {1}, blockingOpacitySum: {2}, grayscaleSum: {3}, illumination: {4}, blockingOpacity: {5}", visiblePointsCount, blockingOpacityPointsCount, blockingOpacitySum, grayscaleDifferenceSum, (visiblePointsCount > 0 ? (grayscaleDifferenceSum / visiblePointsCount) : 0), (blockingOpacityPointsCount > 0 ? (blockingOpacitySum / blockingOpacityPointsCount) : 0));
		}
	}
}
