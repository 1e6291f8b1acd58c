/*
 * Models a removable part cut from a jaw bone, with numeric shape parameters, a surface seam, a
 * pose, and cached meshes for lid, physical geometry and analogue. Changing a shape parameter or
 * the pose, or editing the seam, calls RegenerateCurrentObject. That clears the cache, rebuilds
 * the part through PartPreparations.Removable, then starts ValidateAnalogue in the background. The
 * validation subtracts the analogue from a copy of the bone's base mesh via CombineWith and
 * reports the outcome in LastException. Assignments through PoseLocal pass through
 * EnforcedJawRidgeOrientation, which turns the part toward the jaw ridge when a bone is known.
 */
using at2.DotNet;
using at2.DotNet.Windows;
using Ralvirix.Environment.Catalogue;
using Ralvirix.Environment.Geometric;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.Models;
using Ralvirix.EasyModel.Models.GeometryOperations;
using Ralvirix.EasyModel.Models.Operations;
using Ralvirix.Models.Annotations;
using SharpDX;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using At2MeshDllWrapper;
using HelixToolkit.SharpDX.Core;
using At2MeshDllWrapper.Editing;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class RemovableBase : ToothSpotModifierBase, IHasSurfaceSeam
	{
		/// <summary>
		/// Derived from Physical, so OnPropertyChanged re-raises Agent whenever Physical changes.
		/// </summary>
		public override MeshGeometry3D Agent { get { return Physical?.Geometry; } }

		public MeshHandle Lid { get; set; }

		public MeshHandle Analogue { get; set; }

		private PhysicalGeometry _Physical = null;
		public PhysicalGeometry Physical
		{
			get
			{
				return _Physical;
			}
			set
			{
				SetProperty(ref _Physical, value);
			}
		}

		private ObservableCollection<int> _Selection = new ObservableCollection<int>();

		[Obsolete("use PreparationSeam")]
		public ObservableCollection<int> Selection
		{
			get { return _Selection; }
			protected set { SetProperty(ref _Selection, value); }
		}

		/// <summary>
		/// Serialized through the private field because the property has no setter; both
		/// constructors subscribe OnPrepSeamPropChanged to it.
		/// </summary>
		[DataMember(Name = "prep-seam")]
		private SurfaceSeam _TheSurfaceSeam = new SurfaceSeam();
		public SurfaceSeam TheSurfaceSeam
		{
			get
			{
				return _TheSurfaceSeam;
			}
		}
		private bool _IsRotationCustom = false;
		[DataMember(Name = "is-rotation-custom")]
		public bool IsRotationCustom
		{
			get
			{
				return _IsRotationCustom;
			}
			set
			{
				SetProperty(ref _IsRotationCustom, value);
			}
		}

		private double _SpacingUpper = 0.100;

		private double _SpacingConeSide = 0.045;

		private double _SpacingConeBottom = 0.5;

		private double _RimHeight = 1;

		private double _RimDepth = 0.2;



		/// <summary>
		/// Cone height, cone angle and stopper height start at 12, 5 and 11 here, while Reset uses
		/// 8, 4 and 7.
		/// </summary>
		private double _ConeHeight = 12;

		private double _ConeAngle = 5;

		private double _HoleDiameter = 2.5;

		private double _StopperHeight = 11;

		private double _StopperRadiusUpper = 1;

		private double _StopperRadiusLower = 1.5;

		private double _EyeletRadius = 1.5;

		private double _EyeletPositionVertical = 3;

		[DataMember(Name = "spacing-upper")]
		public double SpacingUpper
		{
			get { return _SpacingUpper; }
			set
			{
				SetProperty(ref _SpacingUpper, value);
			}
		}

		[DataMember(Name = "spacing-cone-side")]
		public double SpacingConeSide
		{
			get { return _SpacingConeSide; }
			set
			{
				SetProperty(ref _SpacingConeSide, value);
			}
		}

		[DataMember(Name = "spacing-cone-bottom")]
		public double SpacingConeBottom
		{
			get { return _SpacingConeBottom; }
			set
			{
				SetProperty(ref _SpacingConeBottom, value);
			}
		}

		[DataMember(Name = "rim-height")]
		public double RimHeight
		{
			get { return _RimHeight; }
			set
			{
				SetProperty(ref _RimHeight, value);
			}
		}

		[DataMember(Name = "rim-depth")]
		public double RimDepth
		{
			get { return _RimDepth; }
			set
			{
				SetProperty(ref _RimDepth, value);
			}
		}

		[DataMember(Name = "cone-height")]
		public double ConeHeight
		{
			get { return _ConeHeight; }
			set
			{
				SetProperty(ref _ConeHeight, value);
			}
		}
		[DataMember(Name = "cone-angle")]
		public double ConeAngle
		{
			get { return _ConeAngle; }
			set
			{
				SetProperty(ref _ConeAngle, value);
			}
		}

		[DataMember(Name = "hole-diameter")]
		public double HoleDiameter
		{
			get { return _HoleDiameter; }
			set
			{
				SetProperty(ref _HoleDiameter, value);
			}
		}

		[DataMember(Name = "stopper-height")]
		public double StopperHeight
		{
			get { return _StopperHeight; }
			set
			{
				// Clamped to ConeHeight - 1: with ConeHeight 12, a request of 11.5 is stored as
				// 11.
				SetProperty(ref _StopperHeight, Math.Min(value, ConeHeight - 1));
			}
		}

		[DataMember(Name = "stopper-radius-upper")]
		public double StopperRadiusUpper
		{
			get { return _StopperRadiusUpper; }
			set { SetProperty(ref _StopperRadiusUpper, value, OnStopperRadiusUpperChanged); }
		}

		[DataMember(Name = "stopper-radius-lower")]
		public double StopperRadiusLower
		{
			get { return _StopperRadiusLower; }
			set { SetProperty(ref _StopperRadiusLower, value, OnStopperRadiusLowerChanged); }
		}

		[DataMember(Name = "eyelet-radius")]
		public double EyeletRadius
		{
			get
			{
				return _EyeletRadius;
			}
			set
			{
				// Never below 0.1; a request of 0 stores 0.1.
				SetProperty(ref _EyeletRadius, Math.Max(0.1, value));
			}
		}

		[DataMember(Name = "eyelet-position-vertical")]
		public double EyeletPositionVertical
		{
			get
			{
				return _EyeletPositionVertical;
			}
			set
			{
				SetProperty(ref _EyeletPositionVertical, value);
			}
		}

		public override Pose PoseLocal
		{
			get
			{
				return base.PoseLocal;
			}
			// The position is kept as given. The rotation is replaced by
			// EnforcedJawRidgeOrientation, which aligns it to the ridge while a jaw bone is found
			// and the computation succeeds.
			set
			{
				var newQuaternion = EnforcedJawRidgeOrientation(value);
				base.PoseLocal = new Pose(value.Position, newQuaternion);
			}
		}

		/// <summary>
		/// Source whose token ValidateAnalogue reads; RegenerateCurrentObject passes it to
		/// CancelReuse before each rebuild so a running validation gets cancelled.
		/// </summary>
		private CancellationTokenSource _ValidationCts;
		/// <summary>
		/// Async void, so the caller continues at once. The outcome lands in LastException: null on
		/// success, the exception itself for an InfoExceptionBase, and unchanged on cancellation.
		/// Other errors go to DealMessageError and leave the earlier value.
		/// </summary>
		protected async void ValidateAnalogue()
		{
			try
			{
				var ct = _ValidationCts.Token;
				// The combined mesh is discarded; only whether CombineWith succeeds on the copied
				// base mesh matters.
				await Task.Run(delegate
				{
					var testTarget = InJawBone?.Base?.At2Mesh;
					ExceptionErrorHandling.Require(testTarget, "testTarget");
					MeshHandle copyAbutment = Copy.CopyTriangleMesh(testTarget);
					ct.ThrowIfCancellationRequested();

					try
					{
						CombineWith(ref copyAbutment, InJawBone, InOrder);
					}
					catch (Exception)
					{
						// Any failure of the subtraction surfaces as a single
						// CombineImpossibleException, not the original error.
						throw new CombineImpossibleException();
					}
				}, ct);
				// A regeneration that cancelled after the work finished discards this result too.
				ct.ThrowIfCancellationRequested();

				LastException = null;
			}
			catch (InfoExceptionBase e)
			{
				LastException = e;
			}
			catch (OperationCanceledException)
			{
				// validation cancelled, intentionally no further fruitless feedback
			}
			catch (Exception e)
			{
				e.DealMessageError();
			}
		}

		/// <summary>
		/// Turns a proposed local pose into a ridge-aligned local rotation. It places the proposal
		/// in world space via the bone's BasePose plus total pose and finds the closest ridge
		/// point. It then builds a look-at rotation from the proposal's rotated down vector and
		/// that lookup's second item, adds a quarter turn about X, and maps the result back to
		/// local space with the inverse chain rotation. Without a bone the proposed rotation is
		/// returned unchanged. If a step throws, the error is reported and stored, and the proposed
		/// rotation is returned.
		/// </summary>
		protected Quaternion EnforcedJawRidgeOrientation(Pose unconstrained)
		{
			if (InJawBone != null)
			{
				try
				{
					var basePoseChain = InJawBone.BasePose + InJawBone.PoseTotal();
					var proposedTotal = basePoseChain + unconstrained;
					var closest = Operations.JawRidgeExtensions.ClosestPoint3D(InJawBone.Ridge, proposedTotal.Position);

					var mapToDeltaRotation = Quaternion.RotationAxis(Vector3.UnitX, MathF.PI / 2);

					var worldOrigin = Vector3.Down;
					var mapOntoReference = QuaternionExtensions.LookAtCorrect(Vector3.Transform(worldOrigin, proposedTotal.Rotation), closest.Item2) * mapToDeltaRotation;

					var inverse = basePoseChain.Inverse;
					return inverse.Rotation * mapOntoReference;
				}
				catch (Exception e)
				{
					e.DealMessageError();
					LastException = e;
				}
			}
			return unconstrained.Rotation;
		}

		/// <summary>
		/// The assignment still passes through the PoseLocal setter, so with a jaw bone present the
		/// rotation is re-aligned to the ridge as well.
		/// </summary>
		protected void EstimateModelPosePosition()
		{
			// also vevrsteht sich: vorhandene Orientierung bleibt erhalten
			// täten wir auch die Orienzierung anpassen, wäre wenig Sinn im Vorhandensein der Eigenschaft sIsRotationCustom
			PoseLocal = new Pose(TheSurfaceSeam.Center, PoseLocal.Rotation);
		}

		/// <summary>
		/// Sets the local rotation to the inverse of the bone's base-plus-total rotation and marks
		/// it custom, so later seam edits skip this step. The setter then applies the ridge
		/// alignment; without a bone nothing happens, and errors are only reported.
		/// </summary>
		protected void InitModelPoseRotation()
		{
			if (InJawBone == null)
				return;

			try
			{
				var basePoseChain = InJawBone.BasePose + InJawBone.PoseTotal();
				PoseLocal = new Pose(PoseLocal.Position, basePoseChain.Inverse.Rotation);
				IsRotationCustom = true;
			}
			catch (Exception e)
			{
				e.DealMessageError();
			}
		}

		/// <summary>
		/// The pending validation is cancelled before the cache is cleared. Without an order, the
		/// cache is cleared and nothing is rebuilt; validation starts only when
		/// PartPreparations.Removable succeeded.
		/// </summary>
		protected void RegenerateCurrentObject(int clearCacheOp)
		{
			BlockingOperationIndication.Do();
			CancellationTokenSourceExtensions.CancelReuse(ref _ValidationCts);

			ClearCache(clearCacheOp);

			if (InOrder == null)
				return;

			try
			{
				PartPreparations.Removable(this, InOrder, null);
				LastException = null;
			}
			catch (Exception e)
			{
				e.DealMessageError();
				LastException = e;
			}

			if (LastException == null)
			{
				// Placeholder that the validation later replaces with null or its own info
				// exception, so LastException is non-null while the test runs.
				LastException = new InfoExceptionBase("Stumpfanalog wird getestet ...", "");
				ValidateAnalogue();
			}
		}

		protected override void OnPropertyChanged(PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);
			// Any shape parameter or a pose change triggers a rebuild that keeps the lid.
			// StopperHeight is re-clamped first because a smaller ConeHeight can leave it too
			// high: ConeHeight 8 with StopperHeight 11 yields 7.
			if (args.From(nameof(SpacingUpper)) || args.From(nameof(SpacingConeSide)) ||
				args.From(nameof(RimHeight)) || args.From(nameof(RimDepth)) ||
				args.From(nameof(ConeHeight)) || args.From(nameof(ConeAngle)) ||
				args.From(nameof(SpacingConeBottom)) || args.From(nameof(HoleDiameter)) ||
				args.From(nameof(StopperHeight)) || args.From(nameof(StopperRadiusUpper)) ||
				args.From(nameof(StopperRadiusLower)) ||
				args.From(nameof(EyeletPositionVertical)) || args.From(nameof(EyeletRadius)) ||
				args.From(nameof(PoseLocal)))
			{
				StopperHeight = StopperHeight; // validate StopperHeight for minimal height difference to ConeHeight.

				// regenerate stump
				RegenerateCurrentObject (CLEAR_CACHE_FROM_LID);
			}

			if (args.From(nameof(Physical)))
			{
				RaisePropertyChanged(nameof(Agent));
			}
		}

		/// <summary>
		/// A PropertyName of "*" counts as a bulk update: the position may follow the seam points,
		/// but the rotation is left alone and nothing is rebuilt. Any other change resets the
		/// rotation unless it is custom, then rebuilds with variant 0, which also drops the lid.
		/// </summary>
		protected void OnPrepSeamPropChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.From(nameof(SurfaceSeam.Points)))
			{
				EstimateModelPosePosition();
			}
			if (e.PropertyName != "*")
			{
				// if this change isn't sweep up, regard as manual modification and reset rotation
				if (!IsRotationCustom)
					InitModelPoseRotation();

				RegenerateCurrentObject(0);
			}
		}

		/// <summary>
		/// Keeps StopperRadiusUpper at or below StopperRadiusLower: lowering Lower to 0.8 while
		/// Upper is 1 pulls Upper down to 0.8.
		/// </summary>
		private void OnStopperRadiusLowerChanged()
		{
			if (StopperRadiusLower < StopperRadiusUpper)
			{
				StopperRadiusUpper = StopperRadiusLower;
			}
		}

		/// <summary>
		/// Mirror rule: raising Upper to 2 while Lower is 1.5 pushes Lower up to 2.
		/// </summary>
		private void OnStopperRadiusUpperChanged()
		{
			if (StopperRadiusUpper > StopperRadiusLower)
			{
				StopperRadiusLower = StopperRadiusUpper;
			}
		}

		/// <summary>
		/// Variant CLEAR_CACHE_FROM_LID keeps the lid and any other value drops it; Physical and
		/// Analogue are cleared in both cases.
		/// </summary>
		public override void ClearCache(int variant)
		{
			if (variant != CLEAR_CACHE_FROM_LID)
				Lid = null;
			Physical = null;
			Analogue = null;
		}

		public const int CLEAR_CACHE_FROM_LID = 1;

		public RemovableBase()
		{
			TheSurfaceSeam.Subscribe(OnPrepSeamPropChanged, true);
		}

		protected RemovableBase(RemovableBase pOriginal)
		{
			TheSurfaceSeam.Subscribe(OnPrepSeamPropChanged, true);
		}

		public override ToothSpotModifierBase Clone()
		{
			return new RemovableBase(this);
		}

		/// <summary>
		/// Subtracts the analogue, placed at the bone's BasePose plus this part's total pose, from
		/// currentResult and replaces currentResult with the difference. Analogue and the bone's
		/// Scan must be set.
		/// </summary>
		public override void CombineWith(ref MeshHandle currentResult, JawBone p, OrderPrintCreatable order)
		{
			ExceptionErrorHandling.Require(Analogue, "Analogue");
			ExceptionErrorHandling.Require(p.Scan, "Scan");
			var analogueTransform = (p.BasePose + PoseTotal()).ToMatrix();
			currentResult = BooleanOperations.TriangleMeshBooleanDifference(new BooleanOperations.Parameters(currentResult, Operations.Constants.IDENTITY_ARRAY, Analogue, analogueTransform.ToArray(), Operations.Constants.ERROR_TOLERANCE_GAP));
		}

		/// <summary>
		/// Fourteen values in fixed index order. Index 12 is a constant 0.5 with no property behind
		/// it, and SetAllParametersFromArray does not read it.
		/// </summary>
		public virtual float[] AllParametersToArray()
		{
			return new float[] {(float)SpacingUpper,				// 0
								(float)SpacingConeSide,			// 1
								(float)RimHeight,				// 2
								(float)RimDepth,				// 3
								(float)ConeHeight,				// 4
								(float)ConeAngle,				// 5
								(float)SpacingConeBottom,		// 6
								(float)HoleDiameter,			// 7
								(float)StopperHeight,			// 8
								(float)StopperRadiusUpper,		// 9
								(float)StopperRadiusLower,		// 10
								(float)EyeletPositionVertical,	// 11
								0.5f,							// 12
								(float)EyeletRadius				// 13
			};
		}

		/// <summary>
		/// Needs at least 14 entries. ConeHeight is set before StopperHeight so the clamp uses the
		/// new cone height. Because Upper is set before Lower, a pair of 2 and 1.8 first lifts
		/// Lower to 2, then pulls Upper down to 1.8.
		/// </summary>
		public virtual void SetAllParametersFromArray(float[] p)
		{
			SpacingUpper = p[0];
			SpacingConeSide = p[1];
			RimHeight = p[2];
			RimDepth = p[3];
			ConeHeight = p[4];
			ConeAngle = p[5];
			SpacingConeBottom = p[6];
			HoleDiameter = p[7];
			StopperHeight = p[8];
			StopperRadiusUpper = p[9];
			StopperRadiusLower = p[10];
			EyeletPositionVertical = p[11];
			EyeletRadius = p[13];
		}

		/// <summary>
		/// ConeHeight 8 is set before StopperHeight 7, which is exactly the clamp limit ConeHeight
		/// - 1. When both materials are known, SpacingConeSide then depends on the model and stump
		/// material pair, and pairs not listed keep 0.045.
		/// </summary>
		public virtual void Reset()
		{
			SpacingUpper = 0.1;
			SpacingConeSide = 0.045;
			SpacingConeBottom = 0.5;
			RimHeight = 1;
			RimDepth = 0.2;
			HoleDiameter = 2.5;
			StopperRadiusUpper = 1;
			StopperRadiusLower = 1.5;
			EyeletRadius = 1.5;
			EyeletPositionVertical = 3;

			ConeHeight = 8;
			ConeAngle = 4;

			StopperHeight = 7;

			if (null != Materials?.MaterialStump && null != Materials?.MaterialModel)
			{
				int modelId = Materials.MaterialModel.KnownId;
				int stumpId = Materials.MaterialStump.KnownId;
				if (modelId == stumpId)
				{
					// Modell und Stumpf sind gleich, Abstand einheitlich
					switch (stumpId)
					{
						case StumpMaterialCatalogue.ID_GIPS:
							SpacingConeSide = 0.045;
							break;
						case StumpMaterialCatalogue.ID_HS_KERA:
							SpacingConeSide = 0.030;
							break;
						case StumpMaterialCatalogue.ID_KERA_ONLY:
							SpacingConeSide = 0.015;
							break;
						default:
							break;
					}
				}
				else if (modelId == StumpMaterialCatalogue.ID_HS_KERA && stumpId == StumpMaterialCatalogue.ID_GIPS)
				{
					SpacingConeSide = 0.045;
				}
				else if (modelId == StumpMaterialCatalogue.ID_KERA_ONLY && stumpId == StumpMaterialCatalogue.ID_GIPS)
				{
					SpacingConeSide = 0.045;
				}

				else if (modelId == StumpMaterialCatalogue.ID_GIPS && stumpId == StumpMaterialCatalogue.ID_KERA_ONLY)
				{
					SpacingConeSide = 0.035;
				}
				else if (modelId == StumpMaterialCatalogue.ID_KERA_ONLY && stumpId == StumpMaterialCatalogue.ID_HS_KERA)
				{
					SpacingConeSide = 0.030;
				}
				if (modelId == StumpMaterialCatalogue.ID_HS_KERA && stumpId == StumpMaterialCatalogue.ID_KERA_ONLY)
				{
					SpacingConeSide = 0.035;
				}
			}
		}
	}
}
