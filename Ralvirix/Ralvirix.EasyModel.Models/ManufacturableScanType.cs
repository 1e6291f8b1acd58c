using System.Runtime.Serialization;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Scan type of an unconfigured order, printed as it is with its own job. </summary>
	[DataContract]
	public class ManufacturableScanType : ScanType, IManufacturable
	{
		public Job JobPrint { get; set; }
	}
}
