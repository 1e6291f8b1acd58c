/*
 * Carries one face's vertex index list from parsing to fan triangulation.
 */
using System.Collections.Generic;

internal class FaceElementTempData
{
    public List<int> vertexFanList = new List<int>();
}
