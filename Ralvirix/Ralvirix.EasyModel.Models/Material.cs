using System.Runtime.Serialization;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Material of a model or stump; KnownId is one of Ralvirix.Environment.Catalogue.StumpMaterialCatalogue's ids. </summary>
	[DataContract]
	public class Material : NamedBase
	{
		public int KnownId { get; set; }
	}
}
