using System;
using System.Runtime.Serialization;
using g3;
using Ralvirix.EasyModel.Models.Operations;

namespace Ralvirix.EasyModel.Models
{
	/// <summary> How the inside of a printed model is filled. </summary>
	[DataContract]
	public class FillMethod
	{
	}

	/// <summary> Fills with a honeycomb of hexagonal columns. </summary>
	[DataContract]
	public class FillMethod_Hexagons : FillMethod
	{
		private const double CELL_RADIUS = 2 * Constants.HOLLOW_CELL_SIZE;
		private const double WALL = Constants.HOLLOW_CELL_SIZE;
		private const int CELLS = 16;

		private static PhysicalGeometry _HexagonPotential;

		/// <summary>
		/// The columns that may be placed, over a square of CELLS cells a side centred on the origin and standing
		/// on it along +Y; built once, on first read.
		/// </summary>
		public static PhysicalGeometry HexagonPotential
		{
			get
			{
				if (_HexagonPotential == null)
				{
					var lEditor = new MeshEditor(new DMesh3(true, false, false, false));
					double lPitch = Math.Sqrt(3) * CELL_RADIUS + WALL;
					for (int i = 0; i < CELLS; i++)
						for (int j = 0; j < CELLS; j++)
						{
							var lColumn = new CappedCylinderGenerator { BaseRadius = (float)CELL_RADIUS, TopRadius = (float)CELL_RADIUS, Height = (float)(CELL_RADIUS * 4), Slices = 6, WantUVs = false }.Generate().MakeDMesh();
							MeshTransforms.Translate(lColumn, (i - CELLS / 2 + (j % 2) * 0.5) * lPitch, 0, (j - CELLS / 2) * lPitch * Math.Sqrt(3) / 2);
							lEditor.AppendMesh(lColumn);
						}
					_HexagonPotential = new PhysicalGeometry(lEditor.Mesh.ToAt2());
				}
				return _HexagonPotential;
			}
		}
	}
}
