/*
 * Holds glTF camera and extension data in small classes that are turned into glTFLoader schema
 * objects on request. A GltfCamera starts with no perspective. SetPerspective stores the four
 * projection values in a GltfCameraPerspective and sets Type. GetCameraPerspective then builds a
 * schema object from those values, or returns null if none were set. GltfExtensions keeps
 * extensions in the order they were added, and Names follows that order. The Required and Used
 * subclasses add no behavior and only tell the two lists apart by type.
 */
namespace CALVINEX.GltfExport
{
  using System;
  using System.Collections.Generic;

  public class GltfCameraPerspective
  {
    /// <summary>
    /// Keeps the four projection values as given, with no range checks, until GetGltf copies them
    /// into a schema object.
    /// </summary>
    private float aspectRatio_ = 0;
    private float yfov_ = 0;
    private float znear_ = 0;
    private float zfar_ = 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public GltfCameraPerspective(float aspectRatio, float yfov, float znear, float zfar)
    {
      aspectRatio_ = aspectRatio;
      yfov_ = yfov;
      znear_ = znear;
      zfar_ = zfar;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public glTFLoader.Schema.CameraPerspective GetGltf()
    {
      // Builds a new schema object on every call, so edits to the returned object leave the stored
      // values unchanged.
      var result = new glTFLoader.Schema.CameraPerspective();
      result.AspectRatio = aspectRatio_;
      result.Yfov = yfov_;
      result.Znear = znear_;
      result.Zfar = zfar_;
      return result;
    }
  }

  public class GltfCamera : GltfBaseItem
  {
    private GltfCameraPerspective perspective_ = null;

    public string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public GltfCamera(string name)
    {
      Name = name;
    }

  /// <summary>
  /// Only SetPerspective assigns this, so until it runs Type holds the enum's default value.
  /// </summary>
  public glTFLoader.Schema.Camera.TypeEnum Type
      {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private set;
      }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public glTFLoader.Schema.CameraPerspective GetCameraPerspective()
    {
      // A null here means SetPerspective has not been called yet.
      if( perspective_ != null )
        return perspective_.GetGltf();

      return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public void SetPerspective(float aspectRatio, float yfov, float znear, float zfar)
    {
      Type = glTFLoader.Schema.Camera.TypeEnum.perspective;
      // A second call replaces the earlier perspective outright rather than merging the values.
      perspective_ = new GltfCameraPerspective(aspectRatio, yfov, znear, zfar);
    }
  }

  public abstract class GltfExtension
  {
    private string name_ = string.Empty;
    // Only at the top-level, extensions "reference" their glTF Objects using a well-defined structure.
    private GltfBufferView bufferView_ = null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public GltfExtension(string name)
    {
      // Null and empty names both become string.Empty, so Name never returns null.
      name_ = string.IsNullOrEmpty(name) ? string.Empty : name;
    }

    public string Name { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get { return name_; } }

    // Only at the top-level, extensions "reference" their glTF Objects using a well-defined structure.
    public GltfBufferView GltfBufferView
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get { return bufferView_; }
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      set { bufferView_ = value; }
    }
  }

  public class GltfExtensions
  {
    private List<GltfExtension> extensions_ = new List<GltfExtension>();

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public void Add(GltfExtension gltfExtension)
    {
      // There is no duplicate check, so an extension added twice also appears twice in Names.
      extensions_.Add(gltfExtension);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  public List<GltfExtension> GetAll()
    {
      // Returns the live list, so a caller that adds or removes items changes this collection
      // directly.
      return extensions_;
    }

    public string[] Names
    {
      [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
      get
      {
        // A new array is built on each get. For example, extensions added as A then B give ["A",
        // "B"], and an empty collection gives a zero-length array.
        var names = new string[extensions_.Count];

        for( int i = 0; i < extensions_.Count; i++)
          names[i] = extensions_[i].Name;

        return names;
      }
    }
  }

  public class GltfExtensionsRequired : GltfExtensions
  {
  }

  public class GltfExtensionsUsed : GltfExtensions
  {
  }
}
