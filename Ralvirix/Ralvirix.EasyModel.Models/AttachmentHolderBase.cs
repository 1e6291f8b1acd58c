/*
 * Abstract holder piece placed in a pose hierarchy under an articulator-pin attachment. Its
 * geometry is generated lazily and sized from the base of the jaw bone it belongs to.
 */
using System;
using at2.DotNet;
using g3;
using Ralvirix.Environment;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.HelixExtensions;
using HelixToolkit.SharpDX.Core;

namespace Ralvirix.EasyModel.Models
{
    public abstract class AttachmentHolderBase : ModelBase, IinPoseHierarchy
    {
        private PhysicalGeometry _Physical;

        protected abstract PhysicalGeometry GeneratePhysical();

        public int JawBoneTypeId { get; set; }
        public Pose PoseLocal { get; set; }
        public IinPoseHierarchy PoseParent { get; set; }
        public Attachment_ArticulatorPins Parent { get; internal set; }
        public float LengthTestLocalY => -BottomHeight + 0.04f;
        public float Radius { get; set; } = 5f;

        public PhysicalGeometry Physical
        {
            get
            {
                if (_Physical == null)
                {
                    try
                    {
                        _Physical = GeneratePhysical();
                    }
                    catch (Exception e)
                    {
                        e.DealMessageError();
                    }
                }

                return _Physical;
            }
            set
            {
                _Physical = value;
                RaisePropertyChanged(nameof(Physical));
            }
        }

        /// <summary>
        /// Needs Parent and its InJaw to be set, and JawBoneTypeId indexes the parent's jaw bones.
        /// </summary>
        protected JawBone InBone => Parent.InJaw.Bones[JawBoneTypeId];
        /// <summary>
        /// Depth below the bone base plus 0.022: a base whose lowest Y is -12 gives 12.022, and a
        /// missing base gives 1.022. LengthTestLocalY then sits 0.04 above that, at -11.982.
        /// </summary>
        public float BottomHeight => (-InBone.Base?.Geometry.Bound.Minimum.Y ?? 1f) + 0.022f;
    }
}
