/*
 * Holds the shared state for a check that works with compute buffers and its own camera.
 * BeforeExecute stores the overlap results passed in, then hands the targets to the base check.
 * Render renders the camera, and Release frees every non-null compute buffer. Init runs from the
 * constructor and, like AfterExecute, is empty here.
 */
using UnityEngine;

namespace Evmera.Checks
{
    /// <summary>
    /// Abstract class of Post Effect check. Not Implemented yet.
    /// </summary>
    abstract class PostEffectCheck : BaseCheck
    {
        protected OverlapResults[] results { get; private set; }

        protected ComputeBuffer[] computeBuffers;

        protected ComputeShader computeShader;

        public PostEffectCheck(Camera camera) : base(camera)
        {
            Init();
        }

        protected virtual void Init()
        {
        }

        public virtual void BeforeExecute(TargetsManager.Target[] targets, OverlapResults[] results)
        {
            this.results = results;
            base.BeforeExecute(targets);
        }

        public virtual void AfterExecute()
        {
        }

        public virtual void Render()
        {
            camera.Render();
        }

        protected virtual void Release()
        {
            foreach (var buffer in computeBuffers)
            {
                if (buffer != null)
                {
                    buffer.Release();
                }
            }
        }
    }
}
