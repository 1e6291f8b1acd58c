/// <summary>
/// Holds one vertex's parsed values. Colour channels default to 1.0, so a vertex without colour
/// properties reads as white.
/// </summary>
internal class VertexElementTempData
{
    public float x;
    public float y;
    public float z;
    public float nx;
    public float ny;
    public float nz;
    public float s;
    public float t;
    public float red = 1.0f;
    public float green = 1.0f;
    public float blue = 1.0f;
    public float alpha = 1.0f; 
}
