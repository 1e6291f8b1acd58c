/*
 * An implant placed on a tooth spot. It loads the manufacturer's analogue and abutment meshes from
 * an asset archive chosen by System, and builds derived meshes from them: an extruded analogue, an
 * offset abutment and three socket-protection cylinders. Each mesh is cached until ClearCache or a
 * relevant property change drops it. ManufacturerAnalogue has to load before the abutment because
 * it sets _DominantAxis, which both meshes use for rotation. CombineWith places these meshes with
 * the jaw bone's pose plus the implant's pose: it first unions the socket-protection cylinder into
 * the jaw mesh (when one is configured), then subtracts the analogue.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using at2.DotNet;
using At2MeshDllWrapper;
using At2MeshDllWrapper.CommonTypes;
using At2MeshDllWrapper.Editing;
using static At2MeshDllWrapper.BooleanOperations;

using g3;

using Ralvirix.Environment.G3Extensions;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Environment.Models;

using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Models.Operations;

using Ralvirix.Models.Operations;

using SharpDX;
using SharpDX.Mathematics.Interop;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Implant : ToothSpotModifierBase, IManufacturable
	{
		#region Fields

		/// <summary>
		/// The Manufacturer, System and TheSocketProtection properties read and write through the
		/// Data of these persisted references.
		/// </summary>
		[DataMember(Name = "manufacturer-ref")]
		private PersistentReference<ImplantManufacturer> _ManufacturerRef = new PersistentReference<ImplantManufacturer>();

		[DataMember(Name = "system-ref")]
		private PersistentReference<ImplantSystem> _SystemRef = new PersistentReference<ImplantSystem>();

		[DataMember(Name = "socket-protection-ref")]
		private PersistentReference<SocketProtection> _SocketProtectionRef = new PersistentReference<SocketProtection>();

		/// <summary>
		/// Analogue passes CutClearance * 0.01 to the extrusion, so the default of 100 becomes
		/// 1.0f.
		/// </summary>
		private double _CutClearance = 100.0;

		/// <summary>
		/// PrepareSocketProtectionCaches adds this to the radius of the potential-analogue
		/// cylinder, adds it twice to its height, and moves that cylinder down by it.
		/// </summary>
		private double _SpacingSocketProtection = 0.05;

		/// <summary>
		/// This is added to half the width of the highest hole to give the cylinder radius.
		/// </summary>
		private double _SocketWidth = 0.5;

		/// <summary>
		/// Each cache stays null until its getter builds it. A build that fails leaves the cache
		/// null, so the next read tries again.
		/// </summary>
		private PhysicalGeometry _ManufacturerAbutmentCache = null;

		private MeshHandle _AbutmentAnalogueCache = null;

		private PhysicalGeometry _ManufacturerAnalogueCache = null;

		private MeshHandle _AnalogueCache = null;

		private MeshHandle _SocketProtectionCache = null;

		private MeshHandle _SocketProtectionAnalogueCache = null;

		private MeshHandle _SocketProtectionPotentialAnalogueCache = null;

		private string _CustomSystemDescription;

		private bool _IsAligned = false;

		/// <summary>
		/// FixAxis rotates only when this is 2, the value DetermineDominantAxis returns for a mesh
		/// deeper in Z than tall in Y. It is not persisted and is recomputed whenever the analogue
		/// is reloaded.
		/// </summary>
		private int _DominantAxis = 1;

		#endregion Fields

		#region Methods

		/// <summary> constructor </summary>
		public Implant()
		{
			Name = Strings.Catalogue_ToothSpotModifier_Implant;

			TheSocketProtection = SocketProtection.Default;

			PostConstruction();
		}

		/// <summary>
		/// Only the name, manufacturer, system, custom description and socket protection are
		/// copied. CutClearance, SpacingSocketProtection, SocketWidth and IsAligned keep their
		/// field defaults, and all caches start empty.
		/// </summary>
		protected Implant(Implant pOriginal)
		{
			Name = pOriginal.Name;
			Manufacturer = pOriginal.Manufacturer;
			// This must come after Manufacturer, because the Manufacturer setter resets System to
			// null.
			System = pOriginal.System;
			CustomSystemDescription = pOriginal.CustomSystemDescription;

			TheSocketProtection = pOriginal.TheSocketProtection;

			PostConstruction();
		}

		protected void PostConstruction()
		{
			RegisterValidatableProperty(nameof(Manufacturer), () => BooleanValidation(Manufacturer != null));
			// For AnyOtherManufacturer the rule returns null, so System is not checked; for any
			// other manufacturer a System is required.
			RegisterValidatableProperty(nameof(System), () => Manufacturer is AnyOtherManufacturer ? null : BooleanValidation(System != null));
			// This is the reverse of the System rule: a non-empty description is required only for
			// AnyOtherManufacturer.
			RegisterValidatableProperty(nameof(CustomSystemDescription), () => Manufacturer is AnyOtherManufacturer ? BooleanValidation(!string.IsNullOrEmpty(CustomSystemDescription)) : null);
		}

		#region IManufacturable

		public ImplantManufacturer Manufacturer
		{
			get => _ManufacturerRef.Data;
			// The setter resets System after raising the change even when the same manufacturer is
			// assigned again. OnPropertyChanged drops no mesh cache for Manufacturer or System, so
			// their meshes reload only after ClearCache.
			set
			{
				_ManufacturerRef.Data = value;
				RaisePropertyChanged(nameof(Manufacturer));

				// no null reference
				System = null;
			}
		}

		public ImplantSystem System
		{
			get => _SystemRef.Data;
			set
			{
				_SystemRef.Data = value;
				RaisePropertyChanged(nameof(System));
			}
		}

		[DataMember(Name = "system-custom-desc")]
		public string CustomSystemDescription
		{
			get => _CustomSystemDescription;
			set => SetProperty(ref _CustomSystemDescription, value);
		}

		/// <summary>
		/// Every implant's JobPrint returns this same shared instance.
		/// </summary>
		public static Job StaticJobDefault { get; } = new Job { Name = "200 206" };

		public Job JobPrint => StaticJobDefault;

		#endregion IManufacturable

		#region ToothSpotModifierBase

		/// <summary>
		/// This is null when the analogue failed to load.
		/// </summary>
		public override HelixToolkit.SharpDX.Core.MeshGeometry3D Agent => ManufacturerAnalogue?.Geometry;

		#endregion ToothSpotModifierBase

		#endregion Methods

		/// <summary> Stecksockelschutz </summary>
		public SocketProtection TheSocketProtection
		{
			get => _SocketProtectionRef.Data;
			set
			{
				_SocketProtectionRef.Data = value;
				RaisePropertyChanged(nameof(TheSocketProtection));
			}
		}

		/// <summary> Ausschneideradds </summary>
		[DataMember(Name = "cut-clearance-v01")]
		public double CutClearance
		{
			get => _CutClearance;
			set => SetProperty(ref _CutClearance, value);
		}

		/// <summary> Abstand zwischen Spot und Bodenfläche </summary>
		[DataMember(Name = "spacing-socket-protection")]
		public double SpacingSocketProtection
		{
			get => _SpacingSocketProtection;
			set => SetProperty(ref _SpacingSocketProtection, value);
		}

		/// <summary> Durchmesser Stecksockelschutz </summary>
		[DataMember(Name = "socket-width")]
		public double SocketWidth
		{
			get => _SocketWidth;
			set => SetProperty(ref _SocketWidth, value);
		}

		[DataMember(Name = "is-aligned")]
		public bool IsAligned
		{
			get => _IsAligned;
			set => SetProperty(ref _IsAligned, value);
		}

		public PhysicalGeometry ManufacturerAbutment
		{
			get
			{
				if (_ManufacturerAbutmentCache is null)
				{
					// ManufacturerAnalogue is read only for its side effect: it loads the analogue
					// and sets _DominantAxis, so the abutment is rotated the same way as the
					// analogue.
					_ = ManufacturerAnalogue;

					try
					{
						// If System is null or the entry is missing, the exception is reported by
						// DealMessageError and the cache stays null.
						var mL = PolyhedronExchange.LoadArchiveMesh("Assets/" + System.MeshArchivePath, System.AbutmentPath);
						_ManufacturerAbutmentCache = new PhysicalGeometry(mL);
						FixAxis(_ManufacturerAbutmentCache.At2Mesh, _DominantAxis);
						// The geometry positions are synced from the rotated At2 mesh so that both
						// views agree.
						_ManufacturerAbutmentCache.SyncFromSource_Positions();
					}
					catch (Exception ex) { ex.DealMessageError(); }
				}

				return _ManufacturerAbutmentCache;
			}
		}

		public MeshHandle AbutmentAnalogue
		{
			get
			{
				if (_AbutmentAnalogueCache is null)
				{
					_AbutmentAnalogueCache = GenerateAbutmentAnalogue();
				}

				return _AbutmentAnalogueCache;
			}
		}

		private MeshHandle GenerateAbutmentAnalogue()
		{
			try
			{
				// The same 0.25 is used as the narrow-band width of the distance grid, the surface
				// offset and the second argument to Render.
				var offset = 250e-3;

				var abutment = ManufacturerAbutment.At2Mesh.ToG3();

				var implicit1 = abutment.ToImplicit(offset, MeshSignedDistanceGrid.InsideModes.CrossingCount, MeshSignedDistanceGrid.ComputeModes.NarrowBandOnly, null);

				// ImplicitOffset3d subtracts Offset from the signed distance, so the rendered
				// surface lies 0.25 outside the abutment.
				var implicitOffset = new ImplicitOffset3d { A = implicit1, Offset = offset };

				var g3Mesh = implicitOffset.Render(ManufacturerAbutment.Geometry.Bound.ToG3(), offset);

				return g3Mesh.ToAt2(true);
			}
			catch (Exception ex) { ex.DealMessageError(); }

			// Any failure, including a null ManufacturerAbutment, yields null, and
			// AbutmentAnalogue will try again on its next read.
			return null;
		}

		public PhysicalGeometry ManufacturerAnalogue
		{
			get
			{
				if (_ManufacturerAnalogueCache is null)
				{
					try
					{
						var mL = PolyhedronExchange.LoadArchiveMesh("Assets/" + System.MeshArchivePath, System.BasePath);
						// The axis is measured on the mesh as loaded, before FixAxis rotates it.
						_DominantAxis = DetermineDominantAxis(mL);
						_ManufacturerAnalogueCache = new PhysicalGeometry(mL);
						FixAxis(_ManufacturerAnalogueCache.At2Mesh, _DominantAxis);
						_ManufacturerAnalogueCache.SyncFromSource_Positions();
					}
					catch (Exception ex) { ex.DealMessageError(); }
				}

				return _ManufacturerAnalogueCache;
			}
		}

		public MeshHandle Analogue
		{
			get
			{
				if (_AnalogueCache is null)
				{
					try
					{
						var mH = Copy.CopyTriangleMesh(ManufacturerAnalogue.At2Mesh);
						// The extrusion is applied to the handle returned by CopyTriangleMesh, not
						// to ManufacturerAnalogue.At2Mesh. For example, a CutClearance of 50
						// passes 0.5f.
						Special.Implants.ExtrudeModellanalog(mH, 20f, (float)(CutClearance * 0.01));
						_AnalogueCache = mH;
					}
					catch (Exception ex) { ex.DealMessageError(); }
				}

				return _AnalogueCache;
			}
		}

		public MeshHandle SocketProtectionCylinder
		{
			get
			{
				// When any one of the three socket caches is null, all three are rebuilt together.
				if (_SocketProtectionCache is null)
				{
					PrepareSocketProtectionCaches();
				}

				return _SocketProtectionCache;
			}
		}

		public MeshHandle SocketProtectionAnalogue
		{
			get
			{
				if (_SocketProtectionAnalogueCache is null)
				{
					PrepareSocketProtectionCaches();
				}

				return _SocketProtectionAnalogueCache;
			}
		}

		public MeshHandle SocketProtectionPotentialAnalogue
		{
			get
			{
				if (_SocketProtectionPotentialAnalogueCache is null)
				{
					PrepareSocketProtectionCaches();
				}

				return _SocketProtectionPotentialAnalogueCache;
			}
		}

		/// <summary>
		/// A quarter turn about X swaps the Y and Z extents, so a mesh found to be deeper than tall
		/// ends up with its long axis along Y. The hole sorting in PrepareSocketProtectionCaches
		/// relies on this.
		/// </summary>
		protected void FixAxis(MeshHandle of, int ofAxis)
		{
			if (ofAxis == 2)
			{
				var toRotate = Matrix.RotationX((float)Math.PI / 2f).ToArray();
				Transform.TransformMesh(of, toRotate);
			}
		}

		/// <summary>
		/// This uses SharpDX extents: it returns 2 if the Z extent exceeds the Y extent, otherwise
		/// 1 (ties also give 1). For example, a Y extent of 10 and a Z extent of 12 gives 2.
		/// </summary>
		protected int DetermineDominantAxis(HelixToolkit.SharpDX.Core.MeshGeometry3D of)
		{
			var positions = of.Positions;

			var axis = 1;

			var aabb = BoundingBox.FromPoints(positions.ToArray());

			if (aabb.Depth > aabb.Height)
			{
				axis = 2;
			}

			return axis;
		}

		protected void PrepareSocketProtectionCaches()
		{
			var verts = ManufacturerAnalogue.Geometry.Positions;

			// The analogue needs at least one detected hole. Holes are ordered by the Y of each
			// hole's first vertex, and if there is only one, it serves as both the lowest and the
			// highest.
			var holes = Holes.TriangleMeshDetectHoles(ManufacturerAnalogue.At2Mesh);
			Array.Sort(
				holes,
				(x, y) => Math.Sign(verts[x.Indices[0]].Y - verts[y.Indices[0]].Y));

			Component lowestHole = holes[0];
			Component highestHole = holes[holes.Length - 1];

			// Each hole's vertices are selected by position index, so the indices in
			// Geometry.Positions must match those of At2Mesh.
			var aabb0 = BoundingBox.FromPoints(verts.Where((Vector3 vert, int i) => lowestHole.Indices.Contains(i)).ToArray());
			var aabb1 = BoundingBox.FromPoints(verts.Where((Vector3 vert, int i) => highestHole.Indices.Contains(i)).ToArray());

			var epsilon = 1e-3f;

			var origin = aabb0.Center + Vector3.Down * epsilon;
			// Example: lowest hole centred at Y = 0, highest at Y = 8, highest hole 4 wide,
			// SocketWidth 0.5. That gives an origin Y of -0.001, a radius of 2.5 and a height of
			// 8.002.
			var rad = aabb1.Width * 0.5f;
			var height = aabb1.Center.Y - origin.Y + epsilon;
			rad += (float)SocketWidth;
			var offset = (float)SpacingSocketProtection;

			_SocketProtectionCache = GeometryOperationHelpers.GenerateAt2Cylinder(height, rad);
			Transform.TransformMesh(_SocketProtectionCache, Matrix.Translation(origin).ToArray());
			// The second cylinder is epsilon wider, 2·epsilon taller and moved down by epsilon, so
			// it overhangs the first by epsilon at each end.
			_SocketProtectionAnalogueCache = GeometryOperationHelpers.GenerateAt2Cylinder(height + epsilon * 2, rad + epsilon);
			Transform.TransformMesh(_SocketProtectionAnalogueCache, Matrix.Translation(origin + Vector3.Down * epsilon).ToArray());

			// fuer Abdruckteile
			_SocketProtectionPotentialAnalogueCache = GeometryOperationHelpers.GenerateAt2Cylinder(height + offset * 2, rad + offset);
			// This cylinder is built in the same way, but with SpacingSocketProtection (default
			// 0.05) in place of epsilon.
			Transform.TransformMesh(_SocketProtectionPotentialAnalogueCache, Matrix.Translation(origin + Vector3.Down * offset).ToArray());
		}

		/// <summary>
		/// Every cache is dropped; the next read of each getter rebuilds it.
		/// </summary>
		public override void ClearCache(int variant = 0)
		{
			_ManufacturerAbutmentCache = null;
			_ManufacturerAnalogueCache = null;
			_AnalogueCache = null;
			_AbutmentAnalogueCache = null;
			_SocketProtectionCache = null;
			_SocketProtectionAnalogueCache = null;
			_SocketProtectionPotentialAnalogueCache = null;
		}

		#region IClone

		/// <summary>
		/// The clone shares no caches; it rebuilds its meshes on first read.
		/// </summary>
		public override ToothSpotModifierBase Clone() => new Implant(this);

		#endregion IClone

		#region ModelBase

		/// <summary>
		/// The base is notified first. After that, only the caches that depend on the changed
		/// property are dropped.
		/// </summary>
		protected override void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs args)
		{
			base.OnPropertyChanged(args);

			if (args.From(nameof(CutClearance)))
			{
				_AnalogueCache = null;
			}

			if (args.From(nameof(SpacingSocketProtection)) || args.From(nameof(SocketWidth)))
			{
				_SocketProtectionCache = null;
				_SocketProtectionAnalogueCache = null;
				_SocketProtectionPotentialAnalogueCache = null;
			}
		}

		#endregion ModelBase

		#region ICombinationalManipulation

		public override void CombineWith(ref MeshHandle currentResult, JawBone p, OrderPrintCreatable order)
		{
			// The pose is the jaw bone's BasePose plus this implant's PoseTotal. The same matrix
			// positions both the cylinder and the analogue, while currentResult keeps the
			// identity.
			var implantTransform = (p.BasePose + this.PoseTotal()).ToMatrix().ToArray();

			if (TheSocketProtection?.IsAny ?? false)
			{
				try
				{
					// Reading SocketProtectionAnalogue builds all three socket caches, so
					// SocketProtectionCylinder is filled by the time the union runs.
					ExceptionErrorHandling.Require(SocketProtectionAnalogue, nameof(SocketProtectionAnalogue));

					currentResult = BooleanOperations.TriangleMeshBooleanUnion(
						new Parameters(currentResult, Constants.IDENTITY_ARRAY, SocketProtectionCylinder!, implantTransform, Constants.ERROR_TOLERANCE_GAP));
				}
				catch (Failed failed)
				{
					// If the union fails, it is reported and currentResult keeps its previous
					// mesh, so the subtraction below still runs.
					failed.DealBooleanFailed();
				}
				catch (Exception ex)
				{
					ex.DealMessageInfo();
				}
			}

			// This subtraction is not wrapped in a try, so its exceptions reach the caller.
			currentResult = BooleanOperations.TriangleMeshBooleanDifference(
				new Parameters(currentResult, Constants.IDENTITY_ARRAY, Analogue!, implantTransform, Constants.ERROR_TOLERANCE_GAP));
		}

		#endregion ICombinationalManipulation
	}
}
