/*
 * Models a gingiva cut on one jaw bone. It holds serializable shape parameters (a range along the
 * ridge, angles, widths, height and spacing) and four meshes built lazily by virtual Generate
 * methods, which return null here and are overridden by subclasses. ClearCache nulls those meshes
 * so the next read rebuilds them, and seam edits trigger that reset. CombineWith applies the cut
 * to a running jaw mesh: it subtracts implant socket protections from local copies of the analogue
 * and keep shape, stores the overlap of the current result with the keep shape as Kept, then
 * removes the analogue from the current result.
 */
using at2.DotNet;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Environment;
using Ralvirix.Environment.G3Extensions;
using Ralvirix.Environment.Helpers;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Environment.Models;
using Ralvirix.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using SharpDX;
using At2MeshDllWrapper;
using At2MeshDllWrapper.Editing;
using At2MeshDllWrapper.CommonTypes;
using g3;
using At2MeshDllWrapper.Special;


namespace Ralvirix.EasyModel.Models
{
    /// <summary>
    /// Only DataMember members are serialized, so the cached meshes are not stored and are
    /// regenerated from the parameters after loading.
    /// </summary>
    [DataContract]
    public class GingivaCut : PhysicalObjectBase, IHasSurfaceSeam
    {
        /// <summary>
        /// Persisted copy of JawBoneTypeId, starting at -1; JawBoneTypeIdChanged keeps it in step
        /// and the OnDeserialized handler writes it back.
        /// </summary>
        [DataMember(Name = "jaw-bone-type-id")]
        protected int _SavedJawBoneTypeId = -1;

        /// <summary>
        /// GenerateKept returns null here, so until CombineWith assigns Kept this falls back to
        /// KeepShape; reading either may trigger its generation.
        /// </summary>
        public override MeshGeometry3D Agent { get { return Kept?.Geometry ?? KeepShape?.Geometry; } }

        #region derived unless somebody set it

        private PhysicalGeometry _KeepShape;

        /// <summary>
        /// A null backing field (at first or after ClearCache) makes the next read call
        /// GenerateKeepShape and cache the result; a null result is not cached, so generation is
        /// tried again on every read.
        /// </summary>
        public PhysicalGeometry KeepShape { get { return _KeepShape ?? (_KeepShape = this.GenerateKeepShape()); } set { SetProperty(ref _KeepShape, value); } }

        #endregion


        private PhysicalGeometry _Kept;

        public PhysicalGeometry Kept { get { return _Kept ?? (_Kept = this.GenerateKept()); } set { SetProperty(ref _Kept, value); } }

        /// <summary>
        /// Protected so subclasses can fill it as a side effect while they generate the keep shape.
        /// </summary>
        protected At2MeshDllWrapper.MeshHandle _Analogue;
        public At2MeshDllWrapper.MeshHandle Analogue { get { return _Analogue ?? (_Analogue = this.GenerateAnalogue()); } set { SetProperty(ref _Analogue, value); } }

        private At2MeshDllWrapper.MeshHandle _Lid;
        /// <summary>
        /// Unlike the other caches, ClearCache keeps this when called with CACHE_CLEAR_KEEP_LID.
        /// </summary>
        public At2MeshDllWrapper.MeshHandle Lid { get { return _Lid ?? (_Lid = this.GenerateLid()); } set { SetProperty(ref _Lid, value); } }

        protected virtual At2MeshDllWrapper.MeshHandle GenerateAnalogue() { return null; }
        protected virtual PhysicalGeometry GenerateKeepShape() { return null; }
        protected virtual PhysicalGeometry GenerateKept() { return null; }
        protected virtual At2MeshDllWrapper.MeshHandle GenerateLid() { return null; }

        /// <summary>
        /// Inset distance, 0.05 by default, that subclasses use to shrink the keep shape relative
        /// to the analogue.
        /// </summary>
        [DataMember(Name = "spacing")]
        public double Spacing { get { return _Spacing; } set { SetProperty(ref _Spacing, value); } }

        private double _Spacing = 0.05;

        #region fix irregularity generation

        /// <summary>
        /// Variant for ClearCache and UpdateCutMesh that clears every cache except Lid.
        /// </summary>
        public const int CACHE_CLEAR_KEEP_LID = 1;
        /// <summary>
        /// Smallest gap kept between Start and End while StartEndDefined is true.
        /// </summary>
        protected const double LIMIT_SPACING = 0.001;
        /// <summary>
        /// Has no effect while InOrder is null; otherwise forwards the variant to ClearCache.
        /// </summary>
        protected void UpdateCutMesh(int cacheClearOp = 0)
        {
            if (InOrder == null) return;
            ClearCache(cacheClearOp);
        }

        #endregion

        #region range along the ridge that defines the gingiva cut boundary

        /// <summary>
        /// Start and End are clamped against each other only while this is true.
        /// </summary>
        private bool _StartEndDefined;
        private double _Start;
        private double _End;

        /// <summary>
        /// Setting Start or End runs the matching handler, which renames the cut and clamps the
        /// value.
        /// </summary>
        [DataMember(Name = "start")]
        public double Start { get { return _Start; } set { SetProperty(ref _Start, value, () => OnStartChanged()); } }

        [DataMember(Name = "end")]
        public double End { get { return _End; } set { SetProperty(ref _End, value, () => OnEndChanged()); } }

        [DataMember(Name = "start-end-defined")]
        public bool StartEndDefined { get { return _StartEndDefined; } set { SetProperty(ref _StartEndDefined, value); } }
        #endregion

        #region angles that define gingiva cut shape

        private double _StartAngle;
        private double _EndAngle;

        [DataMember(Name = "start-angle")]
        public double StartAngle { get { return _StartAngle; } set { SetProperty(ref _StartAngle, value); } }

        [DataMember(Name = "end-angle")]
        public double EndAngle { get { return _EndAngle; } set { SetProperty(ref _EndAngle, value); } }


        private double _StartRollAngle;
        private double _EndRollAngle;

        [DataMember(Name = "start-roll-angle")]
        public double StartRollAngle { get { return _StartRollAngle; } set { SetProperty(ref _StartRollAngle, value); } }

        [DataMember(Name = "end-roll-angle")]
        public double EndRollAngle { get { return _EndRollAngle; } set { SetProperty(ref _EndRollAngle, value); } }

        #endregion


        private double _FloorAngle;
        [DataMember(Name = "floor-angle")]
        public double FloorAngle { get { return _FloorAngle; } set { SetProperty(ref _FloorAngle, value); } }

        private double _FloorAngleAlong;
        [DataMember(Name = "floor-angle-along")]
        public double FloorAngleAlong { get { return _FloorAngleAlong; } set { SetProperty(ref _FloorAngleAlong, value); } }


        private double _WidthIn = 5;
        [DataMember(Name = "width-in")]
        public double WidthIn { get { return _WidthIn; } set { SetProperty(ref _WidthIn, value); } }

        private double _WidthOut = 5;
        [DataMember(Name = "width-out")]
        public double WidthOut { get { return _WidthOut; } set { SetProperty(ref _WidthOut, value); } }


        private double _Height = 10;
        [DataMember(Name = "height")]
        public double Height { get { return _Height; } set { SetProperty(ref _Height, value); } }

        private bool _Rounded = true;
        [DataMember(Name = "rounded")]
        public bool Rounded { get { return _Rounded; } set { SetProperty(ref _Rounded, value); } }


        #region obsolete type stuff
        [DataMember(Name = "type")]
        PersistentReference<GingivaCutType> _TypeRef = new PersistentReference<GingivaCutType>();
        /// <summary>
        /// The setter raises the change notification itself because it writes through the
        /// persistent reference rather than through SetProperty.
        /// </summary>
        [Obsolete("use inheritance")] public GingivaCutType Type { get { return _TypeRef.Data; } set { _TypeRef.Data = value; RaisePropertyChanged(nameof(Type)); } }
        #endregion

        #region TheSurfaceSeam

        /// <summary>
        /// Serialized with the cut and exposed without a setter; the constructor subscribes to its
        /// changes.
        /// </summary>
        [DataMember(Name = "surface-seam")]
        private SurfaceSeam _TheSurfaceSeam = new SurfaceSeam();

        public SurfaceSeam TheSurfaceSeam { get { return _TheSurfaceSeam; } }

        #endregion


        public GingivaCut()
        {
            this.Type = GingivaCutType.Default;
            this.Name = "Gingiva";
            TheSurfaceSeam.PropertyChanged += SeamPropChanged;
        }

        protected virtual void SeamPropChanged(object sender, PropertyChangedEventArgs e)
        {
            // Notifications named "*" are ignored; any other seam change clears every cache, Lid
            // included, because the default variant 0 is not CACHE_CLEAR_KEEP_LID.
            if (e.PropertyName != "*")
                UpdateCutMesh();
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Agent is derived from KeepShape and Kept, so a change to either also notifies Agent.
            if (args.From(nameof(KeepShape))) RaisePropertyChanged(nameof(Agent));
            if (args.From(nameof(Kept))) RaisePropertyChanged(nameof(Agent));
        }

        public override void ClearCache(int variant = 0)
        {
            // The other three caches are always nulled, so the next read of each property
            // regenerates it.
            if (variant != CACHE_CLEAR_KEEP_LID) Lid = null;
            KeepShape = null;
            Kept = null;
            Analogue = null;
            RaisePropertyChanged(nameof(Agent));
        }


        #region Combinatorial Engine

        [OnDeserialized]
        private void GingivaCut_OnDeserialized(StreamingContext streamingContext)
        {
            // Restores the bone type id from its persisted copy once loading is complete.
            this.JawBoneTypeId = this._SavedJawBoneTypeId;
        }

        private void OnEndChanged()
        {
            this.UpdateName();
            if (!StartEndDefined) return;
            // Example: Start 0.3 and End set to 0.3005 gives e = 0.301, so End becomes 0.301; that
            // assignment runs this handler again, which then finds End not below e and stops.
            double e = Start + LIMIT_SPACING;
            if (End < e) End = e;
        }

        private void OnStartChanged()
        {
            this.UpdateName();
            if (!StartEndDefined) return;
            // Mirror of OnEndChanged: Start is pulled down to End − 0.001 when it would come too
            // close to End.
            double e = End - LIMIT_SPACING;
            if (Start > e) Start = e;
        }

        protected override void JawBoneTypeIdChanged(int from, int to)
        {
            base.JawBoneTypeIdChanged(from, to);
            this.UpdateName();
            // Keeps the serialized copy equal to the current id.
            _SavedJawBoneTypeId = to;
        }

        /// <summary>
        /// Hook with no base behaviour; subclasses override it to build Name from their parameters.
        /// </summary>
        protected virtual void UpdateName()
        {
        }

        #endregion

        /// <summary>
        /// Does nothing for a jaw bone of another type; otherwise currentResult is replaced by the
        /// trimmed mesh and Kept is updated.
        /// </summary>
        public void CombineWith(ref At2MeshDllWrapper.MeshHandle currentResult, JawBone p, OrderPrintCreatable order, ToothSpotModifierBase[] modifiers)
        {
            if (JawBoneTypeId != p.JawBoneTypeId) return;

            // Both properties are read here, which generates them if they are not cached.
            ExceptionErrorHandling.Require(Analogue, nameof(Analogue));
            ExceptionErrorHandling.Require(KeepShape, nameof(KeepShape));

            // The socket subtractions below rebind these locals only, so the cached Analogue and
            // KeepShape are not replaced by the loop.
            At2MeshDllWrapper.MeshHandle analogue = Analogue;
            At2MeshDllWrapper.MeshHandle keepShape = KeepShape.At2Mesh;


            foreach (ToothSpotModifierBase mdf in modifiers)
            {
                if (mdf is Implant impl)
                {
                    if (impl.TheSocketProtection?.IsAny == true)
                    {
                        try
                        {
                            ExceptionErrorHandling.Require(impl.SocketProtectionAnalogue, nameof(impl.SocketProtectionAnalogue));
                            ExceptionErrorHandling.Require(impl.SocketProtectionPotentialAnalogue, nameof(impl.SocketProtectionPotentialAnalogue));

                            // Both protection meshes are placed with the bone base pose plus the
                            // implant's total pose, while the mesh they are subtracted from uses
                            // the identity transform.
                            var transfo = (p.BasePose + impl.PoseTotal()).ToMatrix().ToArray();
                            // The analogue loses the socket protection analogue, and the keep
                            // shape loses the potential analogue.
                            analogue = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanDifference(new At2MeshDllWrapper.BooleanOperations.Parameters(analogue, Constants.IDENTITY_ARRAY, impl.SocketProtectionAnalogue, transfo, Constants.ERROR_TOLERANCE_GAP));
                            keepShape = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanDifference(new At2MeshDllWrapper.BooleanOperations.Parameters(keepShape, Constants.IDENTITY_ARRAY, impl.SocketProtectionPotentialAnalogue, transfo, Constants.ERROR_TOLERANCE_GAP));
                        }
                        catch (At2MeshDllWrapper.BooleanOperations.Failed ex)
                        {

                            // A failed boolean is reported and the loop moves on to the next
                            // implant. Any other exception is reported as well.
                            GeometryOperationHelpers.DealBooleanFailed(ex);
                        }
                        catch (Exception ex)
                        {
                            ExceptionErrorHandling.DealMessageError(ex);
                        }
                    }
                }
            }


            // Kept is the part of the incoming result inside the keep shape, computed before the
            // analogue is removed from that result.
            var kept = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanIntersection(new At2MeshDllWrapper.BooleanOperations.Parameters(currentResult, Constants.IDENTITY_ARRAY, keepShape, Constants.IDENTITY_ARRAY, Constants.ERROR_TOLERANCE_GAP));

            // The item_count from the vertex position read, integer-divided by 3 (3000 gives
            // 1000), is the size argument passed to artifact deletion, which edits kept in place.
            var numvert = At2MeshDllWrapper.Mesh.ReadTriangleMeshVertexPosition(kept.Value).item_count;
            Editing.Delete.DeleteTriangleMeshArtifacts(kept, numvert / 3);

            // Assigning Kept also notifies Agent through OnPropertyChanged.
            this.Kept = new PhysicalGeometry(kept);

            // Only this subtraction of the analogue changes the caller's mesh.
            currentResult = At2MeshDllWrapper.BooleanOperations.TriangleMeshBooleanDifference(new At2MeshDllWrapper.BooleanOperations.Parameters(currentResult, Constants.IDENTITY_ARRAY, analogue, Constants.IDENTITY_ARRAY, Constants.ERROR_TOLERANCE_GAP));
        }

    }

    /// <summary>
    /// Old type descriptor, still assigned by the GingivaCut constructor through the obsolete Type
    /// property.
    /// </summary>
    [Obsolete("use inheritance")]
    public class GingivaCutType : NamedBase, IProposesPersistentAdress
    {
        /// <summary>
        /// default
        /// </summary>
        public static readonly GingivaCutType Default = new GingivaCutType { Name = "Flacher Boden", ProposedPersistentAdress = "flat", IsFlat = true };

        /// <summary>
        /// Proposed key under which the instance is persisted; Default uses "flat".
        /// </summary>
        public string ProposedPersistentAdress { get; set; }

        public bool IsFlat { get; set; }

        /// <summary>
        /// default
        /// </summary>
        public GingivaCutType()
        {

        }
    }

}
