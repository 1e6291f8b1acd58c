/*
 * Declares no members of its own; all its data comes from NamedBase.
 */
using at2.DotNet;
using Ralvirix.Environment.Models;
using Ralvirix.Models;
using System.Runtime.Serialization;

namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class OrderType : NamedBase
	{
		public OrderType()
		{
		}
	}
}
