using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SharpDX;

namespace Ralvirix.EasyModel.Models
{
	/// <summary>
	/// The dental arch of a jaw bone as a line along its middle, from one end to the other, in the frame of the
	/// bone's base (teeth up along +Y, front towards +Z). Read it with Operations.JawRidgeExtensions.
	/// </summary>
	[DataContract]
	public class JawRidge
	{
		private const int SAMPLES = 24;

		[DataMember(Name = "points")]
		public List<Vector3> Points { get; set; } = new List<Vector3>();

		/// <summary>
		/// Splits the surface into sectors around a point behind the arch and takes the centre of each sector, then
		/// smooths the line.
		/// </summary>
		public static JawRidge FromSurface(IList<Vector3> pPositions)
		{
			var lResult = new JawRidge();
			if (pPositions.Count == 0)
				return lResult;

			float lMinX = pPositions.Min(p => p.X), lMaxX = pPositions.Max(p => p.X);
			float lMinZ = pPositions.Min(p => p.Z), lMaxZ = pPositions.Max(p => p.Z);
			var lCentre = new Vector2((lMinX + lMaxX) / 2, lMinZ - 0.1f * (lMaxZ - lMinZ) - 1e-3f);
			var lSums = new Vector3[SAMPLES];
			var lCounts = new int[SAMPLES];
			foreach (Vector3 p in pPositions)
			{
				double lAngle = Math.Atan2(p.Z - lCentre.Y, p.X - lCentre.X);
				int lSector = Math.Clamp((int)(lAngle / Math.PI * SAMPLES), 0, SAMPLES - 1);
				lSums[lSector] += p;
				lCounts[lSector]++;
			}
			var lRaw = Enumerable.Range(0, SAMPLES).Where(i => lCounts[i] > 0).Select(i => lSums[i] / lCounts[i]).ToList();
			if (lRaw.Count < 2)
			{
				// no arch to follow: a straight line across
				Vector3 lMiddle = lRaw[0];
				lRaw = new List<Vector3> { new Vector3(lMinX, lMiddle.Y, lMiddle.Z), new Vector3(lMaxX, lMiddle.Y, lMiddle.Z) };
			}
			for (int i = 0; i < lRaw.Count; i++)
				lResult.Points.Add(i == 0 || i == lRaw.Count - 1 ? lRaw[i] : (lRaw[i - 1] + 2 * lRaw[i] + lRaw[i + 1]) / 4);
			return lResult;
		}
	}
}
