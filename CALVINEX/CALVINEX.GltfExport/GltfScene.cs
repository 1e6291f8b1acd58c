/*
 * Holds a scene's top-level nodes. Nodes are created through the shared node collection and then
 * added to this scene's list. Lookups by id ask each top-level node's own GetNode in turn.
 */
using System.Collections.Generic;

namespace CALVINEX.GltfExport
{
  public class GltfScene : GltfBaseItem
  {
    readonly GltfNodes nodes;

    readonly string name;

    readonly List<GltfNode> nodesList;

    public string Name => name;

    public List<GltfNode> Nodes => nodesList;

    public GltfScene( GltfNodes nodes, string name )
    {
      this.nodes = nodes;
      this.name = name;
      nodesList = new List<GltfNode>();
    }

    public GltfNode CreateNode( string id, string name )
    {
      GltfNode node = nodes.CreateNode( id, name, false );
      Nodes.Add( node );
      return node;
    }

    public GltfNode GetNode()
    {
      // Throws ArgumentOutOfRangeException if no node has been created yet.
      return Nodes[0];
    }

    public GltfNode GetNode( string id )
    {
      foreach ( GltfNode gltfNode in Nodes )
      {
        GltfNode node = gltfNode.GetNode( id );
        if ( node != null )
          return node;
      }
      // Returns null when no top-level node's lookup finds the id; otherwise the first match in
      // list order is returned.
      return null;
    }
  }
}
