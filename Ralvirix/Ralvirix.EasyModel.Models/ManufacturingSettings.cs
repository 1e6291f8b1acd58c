using System.Runtime.Serialization;
using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Settings of the printed output of an order. </summary>
	[DataContract]
	public class ManufacturingSettings : ModelBase
	{
		private double _SocketExpansion = 1;

		/// <summary> How far the socket reaches out beyond the border of the scan. </summary>
		[DataMember(Name = "socket-expansion")]
		public double SocketExpansion
		{
			get { return _SocketExpansion; }
			set { SetProperty(ref _SocketExpansion, value); }
		}
	}
}
