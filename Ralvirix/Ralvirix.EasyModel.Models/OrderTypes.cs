/*
 * Holds two shared OrderType instances; ConvertToDesigned assigns Designed to an order's Type.
 */
using at2.DotNet;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
    public static class OrderTypes
    {
		//+++++++++++++++++TYPE+++++++++++++++++++++++++++++
		public static OrderType DesignPending = new OrderType() { Name = "Design und Druck" };
		public static OrderType Designed = new OrderType() { Name = "Druck" };
	}
}
