/*
 * Attribute keys under which primitives store position and normal accessors.
 */
namespace CALVINEX.GltfExport
{
  public abstract class GltfPropertyName
  {
    public const string Position = "POSITION";

    public const string Normal = "NORMAL";
  }
}
