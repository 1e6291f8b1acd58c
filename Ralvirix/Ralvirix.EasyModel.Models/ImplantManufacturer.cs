/*
 * A named manufacturer record with a serialized, change-notifying collection of its implant
 * systems.
 */
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models {
	[DataContract]
	public class ImplantManufacturer : NamedBase {
		[DataMember(Name = "systems")]
		public ObservableCollection<ImplantSystem> ImplantSystems { get; } = new ObservableCollection<ImplantSystem>();
	}
}
