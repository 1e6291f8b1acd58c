/*
 * Maps double keys, kept in ascending order, to arrays of doubles.
 */
using System.Collections.Generic;

namespace Curves
{
	internal class CurveTable : SortedDictionary<double, double[]>
	{
	}
}
