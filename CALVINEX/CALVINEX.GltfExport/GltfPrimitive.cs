/*
 * Builds one mesh primitive from raw index, position and normal arrays. Each array is handed to
 * the shared accessor collection, and the accessor it returns is kept on the primitive. The
 * material comes from a shared material collection by name.
 */
using System.Collections.Generic;

namespace CALVINEX.GltfExport
{
  public class GltfPrimitive
  {
    readonly GltfAccessors accessors;
    readonly GltfMaterials materials;

    public Dictionary<string, GltfAccessor> Attributes { get; private set; }

    public GltfAccessor Indices { get; private set; }

    public GltfMaterial Material { get; private set; }

    public int VerticesCount { get; private set; }

    GltfExtensions primitiveExtensions;

    public Dictionary<string, GltfExtension> Extensions { get; private set; }

    public GltfPrimitive( GltfAccessors accessors, GltfMaterials materials )
    {
      this.accessors = accessors;
      this.materials = materials;
      Attributes = new Dictionary<string, GltfAccessor>();
      Extensions = new Dictionary<string, GltfExtension>();
    }

    public GltfMaterial GetOrCreateMaterial( string name )
    {
      // The material is also stored on the primitive, so a later call with another name replaces
      // it.
      Material = materials.GetOrCreateMaterial( name );
      return Material;
    }

    public void SetIndices( string fileName, int[] data, bool noBuffer = false )
    {
      Indices = accessors.CreateAccessor( fileName, data, true, noBuffer );
    }

    public void SetNormals( string fileName, float[] data, bool noBuffer = false )
    {
      GltfAccessor accessor = accessors.CreateAccessor( fileName, GltfComponentType.Float, GltfAccessorAttributeType.Vec3, data, noBuffer );
      // Dictionary.Add throws if normals were already set, so call this at most once per
      // primitive.
      Attributes.Add( GltfPropertyName.Normal, accessor );
    }

    public void SetVertices( string fileName, float[] data, bool noBuffer = false )
    {
      // Assumes flat xyz triples: 30 floats give 10 vertices, and integer division drops any
      // trailing partial triple.
      VerticesCount = data.Length / 3;
      GltfAccessor accessor = accessors.CreateAccessor( fileName, GltfComponentType.Float, GltfAccessorAttributeType.Vec3, data, noBuffer );
      // Like SetNormals, a second call throws because the POSITION key already exists.
      Attributes.Add( GltfPropertyName.Position, accessor );
    }
  }
}
