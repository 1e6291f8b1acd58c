/*
 * Reads one vertex's position and normal from a SolidWorks tessellation and builds rotated, scaled
 * copies of it. Transform treats each vector as a row vector times a row-major 3x3 matrix held in
 * the first nine entries of rotation.
 */
using System.Runtime.CompilerServices;
using SolidWorks.Interop.sldworks;

internal partial class TessellationVertex
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public TessellationVertex(ITessellation tessellation, int vertexId)
	{
		// The COM results come back as objects and are cast to double arrays.
		this.Points = (double[])tessellation.GetVertexPoint(vertexId);
		this.Normals = (double[])tessellation.GetVertexNormal(vertexId);
	}

	public double[] Normals { get; }

	public double[] Points { get; }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public TessellationVertex Transform(double scale, double[] rotation)
	{
		// Scale multiplies positions only, never normals, and no translation is added. For
		// example, scale 2 with the identity matrix maps point (1,2,3) to (2,4,6).
		return new TessellationVertex(new double[]
		{
			this.Normals[0] * rotation[0] + this.Normals[1] * rotation[3] + this.Normals[2] * rotation[6],
			this.Normals[0] * rotation[1] + this.Normals[1] * rotation[4] + this.Normals[2] * rotation[7],
			this.Normals[0] * rotation[2] + this.Normals[1] * rotation[5] + this.Normals[2] * rotation[8]
		}, new double[]
		{
			this.Points[0] * rotation[0] * scale + this.Points[1] * rotation[3] * scale + this.Points[2] * rotation[6] * scale,
			this.Points[0] * rotation[1] * scale + this.Points[1] * rotation[4] * scale + this.Points[2] * rotation[7] * scale,
			this.Points[0] * rotation[2] * scale + this.Points[1] * rotation[5] * scale + this.Points[2] * rotation[8] * scale
		});
	}
}
