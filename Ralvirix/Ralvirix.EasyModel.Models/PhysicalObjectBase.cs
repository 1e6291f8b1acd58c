/*
 * Abstract base for model objects placed in a jaw. It holds a name, a local pose with an optional
 * pose parent, and the order the object belongs to, and every change goes through SetProperty. The
 * jaw and bone are not stored but looked up on each read: from InOrder to EditJaw, then to the
 * bone indexed by JawBoneTypeId. Subclasses supply ClearCache and may override Agent, PoseLocal
 * and the two change hooks.
 */
using at2.DotNet;
using Ralvirix.Environment.HelixExtensions;
using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using System.Windows;
using Ralvirix.Environment.Catalogue;
using Ralvirix.Environment.Models;
using Localization = Ralvirix.EasyModel.Localization.Strings;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
	/// <summary>
	/// Only members marked DataMember are written by the data contract serializer: pose parent,
	/// local pose and the editing flag. Name, agent settings, jaw bone id and order are not
	/// written.
	/// </summary>
	[DataContract]
	public abstract class PhysicalObjectBase : ModelValidatableBase, INamed, IHasCache, IHasAgent, IinPoseHierarchy
	{
		private double _AgentInterest = 100;
		private bool _IsAgentInterested;

		private int _JawBoneTypeId = -1;
		private bool _IsEditingDone;
		protected Pose _PoseLocal = Pose.Default;
		private string _Name = "";

		private Exception _LastException;
		private OrderPrintCreatable _InOrder;

		public abstract void ClearCache(int variant = 0);

		/// <summary>
		/// Null here; subclasses override it to return a mesh, as RemovableBase does with its
		/// physical geometry.
		/// </summary>
		public virtual HelixToolkit.SharpDX.Core.MeshGeometry3D Agent
		{
			get
			{
				return null;
			}
		}

		public double AgentInterest
		{
			get { return _AgentInterest; }
			set
			{
				SetProperty(ref _AgentInterest, value);
			}
		}

		public bool IsAgentInterested
		{
			get { return _IsAgentInterested; }
			set
			{
				SetProperty(ref _IsAgentInterested, value);
			}
		}

		[DataMember(Name = "pose-parent")]
		public IinPoseHierarchy PoseParent { get; set; } = null;

		public int JawBoneTypeId
		{
			get { return _JawBoneTypeId; }
			set { SetProperty(ref _JawBoneTypeId, value, JawBoneTypeIdChanged); }
		}

		[DataMember(Name = "pose-local")]
		public virtual Pose PoseLocal
		{
			get { return _PoseLocal; }
			set
			{
				SetProperty(ref _PoseLocal, value);
			}
		}

		public string Name
		{
			get { return _Name; }
			set { SetProperty(ref _Name, value); }
		}

		[DataMember(Name = "is-editing-done")]
		public bool IsEditingDone
		{
			get { return _IsEditingDone; }
			set { SetProperty (ref _IsEditingDone, value); }
		}

		public System.Exception LastException
		{
			get { return _LastException; }
			protected set
			{
				SetProperty(ref _LastException, value);
			}
		}

		/// <summary>
		/// A negative id, including the default -1, means no bone and gives null; null also results
		/// when no order or jaw is set.
		/// </summary>
		public JawBone InJawBone
		{
			get
			{
				if (0 > JawBoneTypeId)
					return null;

				return InJaw?.Bones[JawBoneTypeId];
			}
		}

		public Jaw InJaw
		{
			get
			{
				return InOrder?.EditJaw;
			}
		}

		public OrderPrintCreatable InOrder
		{
			get { return _InOrder; }
			set { SetProperty(ref _InOrder, value, InOrderChanged); }
		}

		/// <summary>
		/// Empty hook passed to SetProperty for InOrder; subclasses override it to react.
		/// </summary>
		protected virtual void InOrderChanged(OrderPrintCreatable arg1, OrderPrintCreatable arg2)
		{
		}

		protected virtual void JawBoneTypeIdChanged(int arg1, int arg2)
		{
		}

		/// <summary>
		/// Delegates to InPoseHierarchyExtensions with this object as the hierarchy node.
		/// </summary>
		public Pose PoseTotal() => InPoseHierarchyExtensions.PoseTotal(this);

		public override string ToString()
		{
			return Name;
		}
	}
}
