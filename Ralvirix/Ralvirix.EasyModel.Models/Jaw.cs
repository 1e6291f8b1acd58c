/*
 * Holds a jaw's two bones, with their quadrants and tooth spots, and the modifiers placed on those
 * spots. It links them into a pose hierarchy in which the jaw is the parent of each bone. Each
 * modifier takes as its pose parent the bone at the index given by its JawBoneTypeId.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using at2.DotNet;

using Ralvirix.Environment.HelixExtensions;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Jaw : ModelBase, IinPoseHierarchy
	{
		/// <summary> Bones List wird para in 2 - unteres, oberes Kiefer(0 and 1) geteilt </summary>
		[DataMember(Name = "bones")]
		public List<JawBone> Bones { get; set; } = new List<JawBone> { new JawBone(0), new JawBone(1) };

		[DataMember(Name = "modifier")]
		private ObservableCollection<ToothSpotModifierBase> _Modifier = new ObservableCollection<ToothSpotModifierBase>();

		private Pose _PoseLocal = Pose.Default;

		/// <summary> Enumerates Associated Teeth Spots </summary>
		public IEnumerable<ToothSpot> ToothSpots
		{
			get
			{
				// Spots are produced lazily, bone by bone and then quadrant by quadrant, so the
				// order follows Bones.
				foreach (Quadrant oQuadra in Quadrants)
				foreach (ToothSpot oSpot in oQuadra.ToothSpots)
				{
					yield return oSpot;
				}
			}
		}

		public IEnumerable<Quadrant> Quadrants
		{
			get
			{
				foreach (JawBone oBone in Bones)
				foreach (Quadrant oQuadra in oBone.Quadrants)
				{
					yield return oQuadra;
				}
			}
		}

		public ObservableCollection<ToothSpotModifierBase> ToothSpotModifier => _Modifier;

		/// <summary> Konstruktor </summary>
		public Jaw()
		{
			// DataContractSerializer does not run constructors, so the deserialization callback
			// sets these parent links again.
			foreach (var b in Bones)
			{
				b.PoseParent = this;
			}
		}

		[DataMember(Name = "pose-local")]
		public Pose PoseLocal
		{
			get => _PoseLocal;
			set => SetProperty(ref _PoseLocal, value);
		}

		public IinPoseHierarchy PoseParent { get; set; }

		/// <summary> Wird verwendet, nachdem alle Links gefixt wurden </summary>
		[OnDeserialized]
		private void Jaw_OnDeserialized(StreamingContext pContext)
		{
			// Erlaubt Datei 1.4.x lesen (enthielt noch Maxilla und Mandibula).
			Bones = Bones.GetRange(Bones.Count - 2, count: 2);

			for (var i = 0; i < 2; i++)
			{
				// Ids are reassigned by position, 0 and 1, whatever the file contained.
				Bones[i].JawBoneTypeId = i;
				Bones[i].PoseParent = this;
			}
		}

		public void AddToothSpotModifier(ToothSpotModifierBase p, ToothSpot pWhere)
		{
			// This links the spot and the modifier both ways. JawBoneTypeId must be 0 or 1 to
			// index Bones.
			pWhere.Modifier = p;
			p.Spot = pWhere;
			p.PoseParent = Bones[p.JawBoneTypeId];
			_Modifier.Add(p);
		}

		public void RemoveToothSpotModifier(ToothSpotModifierBase p, ToothSpot pWhere)
		{
			// The spot is cleared even when p is null; otherwise p is unlinked and removed from
			// the list.
			pWhere.Modifier = default;

			if (p != null)
			{
				p.PoseParent = default;
				p.Spot = default;
				_Modifier.Remove(p);
			}
		}
	}
}
