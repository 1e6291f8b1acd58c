using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using at2.DotNet;
using At2MeshDllWrapper;
using Ralvirix.Environment.HelixExtensions;
using Ralvirix.Models.Operations;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
	/// <summary>
	/// One jaw, 0 maxilla or 1 mandible, with its two FDI quadrants (1 and 2, or 3 and 4), the scan of it from the
	/// order's files and the geometry built from that scan for printing. The geometry is read while the bone is in
	/// an order (InOrder) and built again after ClearCache.
	/// </summary>
	[DataContract]
	public class JawBone : TeethHolderBase, IHasSurfaceSeam
	{
		[DataMember(Name = "quadrants")]
		public List<Quadrant> Quadrants { get; set; } = new List<Quadrant> { new Quadrant(), new Quadrant() };

		[DataMember(Name = "surface-seam")]
		private SurfaceSeam _TheSurfaceSeam = new SurfaceSeam();

		[DataMember(Name = "socket-height")]
		private double _SocketHeight = 5;

		private PhysicalGeometry _Scan;
		private PhysicalGeometry _Base;
		private PhysicalGeometry _BaseAnalogueDifference;
		private MeshHandle _Lid;
		private Pose? _BasePose;
		private JawRidge _Ridge;

		/// <summary> For loading; Jaw gives the id afterwards. </summary>
		public JawBone() : this(-1)
		{
		}

		public JawBone(int typeId)
		{
			foreach (Quadrant lQuadrant in Quadrants)
				lQuadrant.PoseParent = this;
			JawBoneTypeId = typeId;
		}

		public SurfaceSeam TheSurfaceSeam => _TheSurfaceSeam;

		/// <summary> Height of the socket below the lowest point of the scan. </summary>
		public double SocketHeight
		{
			get { return _SocketHeight; }
			set { SetProperty(ref _SocketHeight, value); }
		}

		/// <summary>
		/// The scan of this jaw in the order (JawBoneFiles), placed by the file's alignment pose; null without one.
		/// </summary>
		public PhysicalGeometry Scan
		{
			get
			{
				if (_Scan == null && JawBoneTypeId >= 0)
				{
					var lFile = InOrder?.JawBoneFiles[JawBoneTypeId];
					if (lFile != null)
					{
						try
						{
							_Scan = new PhysicalGeometry(PolyhedronExchange.Import(lFile).Transformed(lFile.AlignmentPose.ToMatrix()));
						}
						catch (Exception e)
						{
							e.DealMessageError();
						}
					}
				}
				return _Scan;
			}
		}

		/// <summary> The scan closed by its socket, in the frame of BasePose + PoseTotal(). </summary>
		public PhysicalGeometry Base
		{
			get { return _Base; }
			set { SetProperty(ref _Base, value); }
		}

		/// <summary> The print mesh: the base combined with the modifiers, gingiva cuts and attachments. </summary>
		public PhysicalGeometry BaseAnalogueDifference
		{
			get { return _BaseAnalogueDifference; }
			set { SetProperty(ref _BaseAnalogueDifference, value); }
		}

		/// <summary> The part of the scan inside TheSurfaceSeam. </summary>
		public MeshHandle Lid
		{
			get { return _Lid; }
			set { SetProperty(ref _Lid, value); }
		}

		/// <summary> Places the scan, after PoseTotal(), on its base: see ComputeBasePose. </summary>
		public Pose BasePose
		{
			get
			{
				if (_BasePose == null && Scan != null)
				{
					Matrix lTotal = this.PoseTotal().ToMatrix();
					_BasePose = ComputeBasePose(Scan.Geometry.Positions.Select(p => Vector3.TransformCoordinate(p, lTotal)).ToList(), Scan.Geometry.Indices, JawBoneTypeId);
				}
				return _BasePose ?? Pose.Default;
			}
		}

		/// <summary> The arch of the scan in the frame of the base; null without a scan. </summary>
		public JawRidge Ridge
		{
			get
			{
				if (_Ridge == null && Scan != null)
				{
					Matrix lPlaced = (BasePose + this.PoseTotal()).ToMatrix();
					_Ridge = JawRidge.FromSurface(Scan.Geometry.Positions.Select(p => Vector3.TransformCoordinate(p, lPlaced)).ToList());
				}
				return _Ridge;
			}
		}

		/// <summary>
		/// Turns the jaw so that its teeth point up (+Y) and its front to +Z, with the middle of the arch over the
		/// origin and its top at height 0. The teeth side is where the open scan surface faces on the whole (its
		/// vector area); for a closed surface the maxilla's teeth are taken to point down (-Y), the mandible's up.
		/// The front is the narrower end of the arch.
		/// </summary>
		public static Pose ComputeBasePose(IList<Vector3> pPositions, IList<int> pTriangles, int pJawBoneTypeId)
		{
			Vector3 lUp = Vector3.Zero;
			float lArea = 0;
			for (int t = 0; t + 2 < pTriangles.Count; t += 3)
			{
				Vector3 lNormal = Vector3.Cross(pPositions[pTriangles[t + 1]] - pPositions[pTriangles[t]], pPositions[pTriangles[t + 2]] - pPositions[pTriangles[t]]);
				lUp += lNormal;
				lArea += lNormal.Length();
			}
			lUp = lUp.Length() > 0.05f * lArea && lArea > 0 ? Vector3.Normalize(lUp) : (pJawBoneTypeId == 0 ? -Vector3.UnitY : Vector3.UnitY);

			// the widest horizontal direction runs across the arch
			Vector3 lE1 = Vector3.Normalize(Vector3.Cross(lUp, Math.Abs(lUp.X) < 0.9f ? Vector3.UnitX : Vector3.UnitZ));
			Vector3 lE2 = Vector3.Cross(lUp, lE1);
			Vector3 lMean = pPositions.Aggregate(Vector3.Zero, (a, b) => a + b) / Math.Max(1, pPositions.Count);
			double lXX = 0, lXY = 0, lYY = 0;
			foreach (Vector3 p in pPositions)
			{
				double a = Vector3.Dot(p - lMean, lE1), b = Vector3.Dot(p - lMean, lE2);
				lXX += a * a;
				lXY += a * b;
				lYY += b * b;
			}
			double lAngle = 0.5 * Math.Atan2(2 * lXY, lXX - lYY);
			Vector3 lAcross = (float)Math.Cos(lAngle) * lE1 + (float)Math.Sin(lAngle) * lE2;
			Vector3 lFront = Vector3.Cross(lAcross, lUp);

			// the arch is narrower at its front than over its two back ends
			float lLow = pPositions.Min(p => Vector3.Dot(p, lFront)), lHigh = pPositions.Max(p => Vector3.Dot(p, lFront)), lQuarter = (lHigh - lLow) / 4;
			float Spread(float pFrom, float pTo)
			{
				var lAcrossValues = pPositions.Where(p => Vector3.Dot(p, lFront) >= pFrom && Vector3.Dot(p, lFront) <= pTo).Select(p => Vector3.Dot(p, lAcross)).ToList();
				return lAcrossValues.Count > 0 ? lAcrossValues.Max() - lAcrossValues.Min() : 0;
			}
			if (Spread(lHigh - lQuarter, lHigh) > Spread(lLow, lLow + lQuarter))
				lFront = -lFront;
			Vector3 lSide = Vector3.Cross(lUp, lFront);

			var lRotation = Quaternion.RotationMatrix(new Matrix(
				lSide.X, lUp.X, lFront.X, 0,
				lSide.Y, lUp.Y, lFront.Y, 0,
				lSide.Z, lUp.Z, lFront.Z, 0,
				0, 0, 0, 1));
			var lBox = BoundingBox.FromPoints(pPositions.Select(p => Vector3.Transform(p, lRotation)).ToArray());
			return new Pose(-new Vector3(lBox.Center.X, lBox.Maximum.Y, lBox.Center.Z), lRotation);
		}

		protected override void JawBoneTypeIdChanged(int arg1, int arg2)
		{
			base.JawBoneTypeIdChanged(arg1, arg2);
			// FDI: the maxilla holds quadrants 1 and 2, the mandible 3 and 4; their spots follow (11 ... 18).
			if (arg2 >= 0)
				for (int i = 0; i < Quadrants.Count; i++)
					Quadrants[i].Name = (2 * arg2 + i + 1).ToString();
		}

		[OnDeserialized]
		private void JawBone_OnDeserialized(StreamingContext pContext)
		{
			// Like Jaw and Quadrant: the stored quadrants follow the two made by the constructor; the last two stay.
			Quadrants = Quadrants.GetRange(Quadrants.Count - 2, 2);
			foreach (Quadrant lQuadrant in Quadrants)
				lQuadrant.PoseParent = this;
		}

		protected override void OnIsEnabledChanged()
		{
			foreach (Quadrant lQuadrant in Quadrants)
				lQuadrant.IsEnabled = IsEnabled;
		}

		public override int _CountModifiers<ModifierType>()
		{
			return Quadrants.Sum(q => q._CountModifiers<ModifierType>());
		}

		public override int _CountGingivas()
		{
			return Quadrants.Sum(q => q._CountGingivas());
		}

		protected override void InOrderChanged(OrderPrintCreatable arg1, OrderPrintCreatable arg2)
		{
			base.InOrderChanged(arg1, arg2);
			ClearCache();
		}

		public override void ClearCache(int variant = 0)
		{
			_Scan = null;
			_BasePose = null;
			_Ridge = null;
			Lid = null;
			Base = null;
			BaseAnalogueDifference = null;
		}
	}
}
