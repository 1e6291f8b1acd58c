/*
 * Flags describing a kind of scan: which jaw it belongs to, whether it holds gingiva, abutments or
 * an alignment reference, plus a jaw bone id.
 */
using Ralvirix.Environment.Models;
using System.Runtime.Serialization;
using System.Windows;
using Localization = Ralvirix.EasyModel.Localization.Strings;
using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class ScanType : NamedBase, IProposesPersistentAdress
	{
		[DataMember(Name = "is-gingiva")]
		public bool IsGingiva { get; set; } = false;

		[DataMember(Name = "is-maxilla")]
		public bool IsMaxilla { get; set; } = false;

		[DataMember(Name = "is-mandible")]
		public bool IsMandible { get; set; } = false;

		/// <summary>
		/// Serialized as is-alignment-reference rather than under the property's own name.
		/// </summary>
		[DataMember(Name = "is-alignment-reference")]
		public bool IsOcclusion { get; set; } = false;

		[DataMember(Name = "has-abutments")]
		public bool HasAbutments { get; set; } = false;

		/// <summary>
		/// The following four members have no DataMember, so the data contract serializer does not
		/// write them.
		/// </summary>
		public bool IsRemoveable { get; set; } = false;
		public bool IsJawBone { get; set; } = false;
		public int JawBoneTypeId { get; set; } = -1;

		public string ProposedPersistentAdress { get; set; }
	}
}
