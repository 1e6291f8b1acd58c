internal partial class TessellationVertex
{
	/// <summary>
	/// The identity rotation, row by row, for Transform.
	/// </summary>
	public static readonly double[] DefaultTransform = { 1, 0, 0, 0, 1, 0, 0, 0, 1 };

	public TessellationVertex(double[] normals, double[] points)
	{
		this.Normals = normals;
		this.Points = points;
	}
}
