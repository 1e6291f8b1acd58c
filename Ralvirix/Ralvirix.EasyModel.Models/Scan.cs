/*
 * Describes one scan file: its scan type, held through a persistent reference, an override flag
 * and alignment state. Each constructor registers a validation rule that fails while no type is
 * set.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using at2.DotNet;
using Ralvirix.Environment.HelixExtensions;
using Localization = Ralvirix.EasyModel.Localization.Strings;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Scan : FileMeta
	{
		/// <summary>
		/// Type is serialized through this reference. The Type setter writes into it and raises the
		/// change directly, so assigning the same type still notifies.
		/// </summary>
		[DataMember(Name = "type-ref")]
		private PersistentReference<ScanType> _TypeRef = new PersistentReference<ScanType>();

		[DataMember(Name = "overrides")]
		private bool _Overrides = false;

		private bool _IsAligned = false;
		[DataMember(Name = "alignment-pose")]
		private Pose _AlignmentPose = Pose.Default;

		public ScanType Type
		{
			get
			{
				return _TypeRef.Data;
			}
			set
			{
				_TypeRef.Data = value;
				RaisePropertyChanged(nameof(Type));
			}
		}

		public bool Overrides
		{
			get
			{
				return _Overrides;
			}
			set
			{
				SetProperty(ref _Overrides, value);
			}
		}

		public Pose AlignmentPose
		{
			get { return _AlignmentPose; }
			set
			{
				SetProperty(ref _AlignmentPose, value);
			}
		}

		[DataMember(Name = "is-aligned")]
		public bool IsAligned
		{
			get
			{
				return _IsAligned;
			}
			set
			{
				SetProperty(ref _IsAligned, value);
			}
		}

		protected override FileMeta Clone()
		{
			return new Scan(this);
		}

		/// <summary>
		/// Copies the type, and registers the validation rule again for the new instance.
		/// </summary>
		protected Scan(Scan pOrig)
			: base(pOrig)
		{
			Type = pOrig.Type;

			SetupValidation();
		}

		public Scan()
		{
			SetupValidation();
		}

		public Scan(string path)
		{
			Path = path;
			SetupValidation();
		}

		protected void SetupValidation()
		{
			RegisterValidatableProperty(nameof(Type),
				() => { return BooleanValidation(null != Type); });
		}
	}
}
