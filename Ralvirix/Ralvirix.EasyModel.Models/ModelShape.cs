using System.Runtime.Serialization;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Shape of the printed model. </summary>
	[DataContract]
	public class ModelShape : NamedBase
	{
		/// <summary> Tooth-spot modifiers (stumps, implants, ...) are configured and required. </summary>
		public bool RequiresModifiers { get; set; }

		public bool IsQuadrant { get; set; }

		public bool IsOrthodontist { get; set; }
	}
}
