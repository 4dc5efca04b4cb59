using UnityEngine;

namespace VoxelEngine.Renderers
{
    /// <summary>
    /// Runs every face colour through the adjustment before adding it; without an adjustment the
    /// colour is added as it is.
    /// </summary>
    public class AdjustableSimpleRenderBuffer : SimpleRenderBuffer
    {
        public AdjustColorFunction adjustment;

        public AdjustableSimpleRenderBuffer(AdjustColorFunction adjustment = null, bool createUvs = false, bool renderBottom = false)
            : base(createUvs, renderBottom)
        {
            this.adjustment = adjustment;
        }

        public override void AddFace(ref Vector3 pos, BlockFace face, ref Color32 color, float idx = 1, float idy = 1, float idz = 1)
        {
            var color2 = adjustment == null ? color : adjustment(ref color);
            base.AddFace(ref pos, face, ref color2, idx, idy, idz);
        }
    }
}
