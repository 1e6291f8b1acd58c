/*
 * Keeps an ordered list of glTF scenes that all share one node collection and turns them into
 * glTFLoader Scene schema objects. Scenes are added through CreateScene. SetIndex numbers them by
 * their list position. GetScenes then copies each scene's name and its nodes' indices into the
 * output array, in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using glTFLoader.Schema;
namespace CALVINEX.GltfExport
{
    public class GltfScenes
    {
        readonly GltfNodes nodes_;
        readonly List<GltfScene> scenes_;

        public GltfScenes(GltfNodes nodes)
        {
            nodes_ = nodes;
            scenes_ = new List<GltfScene>();
        }

        public int Count => Scenes.Count;
        public List<GltfScene> Scenes => scenes_;

        public GltfScene CreateScene(string name)
        {
            var scene = new GltfScene(nodes_, name);
            Scenes.Add(scene);
            return scene;
        }

        public Scene[] GetScenes()
        {
            var list = new List<Scene>(Scenes.Count);
            foreach (var scene in Scenes)
            {
                var s = new Scene();
                s.Name = scene.Name;
                // Each node's Index is read when this runs and is not cached, so the output
                // reflects whatever numbering the nodes hold at that moment.
                s.Nodes = scene.Nodes.Select(x => x.Index).ToArray();
                list.Add(s);
            }
            return list.ToArray();
        }

        public void SetIndex()
        {
            var index = 0;
            foreach (var scene in Scenes)
            {
                // Numbering is zero-based in list order, so the third scene created receives index
                // 2.
                scene.SetIndex(index++);
            }
        }
    }
}
