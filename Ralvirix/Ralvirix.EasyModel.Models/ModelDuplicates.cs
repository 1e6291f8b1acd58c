using System.Runtime.Serialization;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Which jaws are printed a second time. </summary>
	[DataContract]
	public class ModelDuplicates : NamedBase
	{
		public bool DuplicateMaxilla { get; set; }

		public bool DuplicateMandible { get; set; }
	}
}
