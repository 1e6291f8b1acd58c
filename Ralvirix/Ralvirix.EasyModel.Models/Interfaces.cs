using At2MeshDllWrapper;
using HelixToolkit.SharpDX.Core;
using Ralvirix.Environment.HelixExtensions;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> Drops derived geometry so that it is built again on the next read. </summary>
	public interface IHasCache
	{
		void ClearCache(int variant = 0);
	}

	/// <summary> Loads its geometries while true and drops them when set to false. </summary>
	public interface IHaveGeometries
	{
		bool HasGeometries { get; set; }
	}

	/// <summary> Materials of the dental model and of its stumps and neighbouring teeth. </summary>
	public interface IHasDentalModelMaterials
	{
		Material MaterialModel { get; }
		Material MaterialStump { get; }
	}

	public interface IHasSurfaceSeam
	{
		SurfaceSeam TheSurfaceSeam { get; }
	}

	/// <summary> The mesh shown for an object, and how much the viewer is drawn to it. </summary>
	public interface IHasAgent
	{
		MeshGeometry3D Agent { get; }
		double AgentInterest { get; set; }
		bool IsAgentInterested { get; set; }
	}

	/// <summary> Merges a part into the print mesh of a jaw bone. </summary>
	public interface ICombinableWithJawBoneInOrder
	{
		void CombineWith(ref MeshHandle currentResult, JawBone p, OrderPrintCreatable order);
	}
}
