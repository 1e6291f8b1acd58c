/*
 * Runs exports with the optional jobs switched on and reads the result as raw JSON, through Node,
 * or through SharpGLTF. The tests cover node properties and custom names, skipping a component
 * from an event handler, cameras, and a motion study turned into an animation. Only the first test
 * changes the static Options.IsProfessional, and it restores it in finally.
 */
using System.IO;
using System.Linq;
using CALVINEX.Export.Lib;
using CALVINEX.Export.TypeLib;
using Newtonsoft.Json.Linq;
using SharpGLTF.Schema2;
using Xunit;

namespace CALVINEX.Tests
{
    public class OtherJobsTests
    {
        /// <summary>
        /// Single throws unless exactly one node has the name, so a missing or duplicated name
        /// fails the test.
        /// </summary>
        static JObject Node(JObject gltf, string name) => (JObject)gltf["nodes"].Single(n => (string)n["name"] == name);

        [Fact]
        public void PropertiesAndNodeNamesFollowTheOptionsOnlyWhenProfessional()
        {
            JObject all, mapped;
            try
            {
                // Set only around these exports and reset in finally, so a failure still leaves
                // later tests with the default.
                Options.IsProfessional = true;
                // In the template, ${ComponentName} gives "Cube-1" and ${Property"PartNo} gives
                // the part number, so the first cube is named "Cube-1-C-100".
                all = Host.Json("assembly.json", new Options { ExportProperties = ExportProperties.All, CustomNodeName = "${ComponentName}-${Property\"PartNo}" });
                var options = new Options { ExportProperties = ExportProperties.Mapped };
                options.PropertyMappingCollection.Add("PartNo", "Number", "");
                // The model has no "Missing" property, so the default "ACME" is written under
                // "Vendor".
                options.PropertyMappingCollection.Add("Missing", "Vendor", "ACME");
                mapped = Host.Json("assembly.json", options);
            }
            finally
            {
                Options.IsProfessional = false;
            }

            // With All, the first node, the root, carries the document's Project and Revision.
            Assert.Equal(("Demo stand", "B"), ((string)all["nodes"][0]["extras"]["Project"], (string)all["nodes"][0]["extras"]["Revision"]));
            Assert.Equal(("C-100", "Steel"), ((string)Node(all, "Cube-1-C-100")["extras"]["PartNo"], (string)Node(all, "Cube-1-C-100")["extras"]["Material"]));
            // Mapped keeps only the mapped properties under their target names, and without a
            // template the node keeps its default name.
            Assert.Equal(new JObject { ["Number"] = "C-100", ["Vendor"] = "ACME" }, Node(mapped, "Cube-2@Default")["extras"], JToken.EqualityComparer);

            // Without the professional flag, the setter leaves ExportProperties at None and the
            // template is not applied: no node has extras, and names keep "@Default" instead of
            // becoming "Cube-1".
            var gated = new Options { ExportProperties = ExportProperties.All, CustomNodeName = "${ComponentName}" };
            Assert.Equal(ExportProperties.None, gated.ExportProperties);
            Assert.All(Host.Json("assembly.json", gated)["nodes"], n => Assert.Null(n["extras"]));
            Assert.NotNull(Node(Host.Json("assembly.json", gated), "Cube-1@Default"));
        }

        [Fact]
        public void SkippedComponentLeavesOutItsSubtree()
        {
            // The handler skips the component loaded from assembly.json, so it and its subtree
            // leave only the root and Base-1.
            var model = Host.Load("stand.json", setUp: export => export.ProcessComponent += (sender, e) => e.Skip = Path.GetFileName(e.FilePath) == "assembly.json");
            Assert.Equal(new[] { "stand.json@Default", "Base-1@Default" }, model.LogicalNodes.Select(n => n.Name).ToArray());
        }

        [Fact]
        public void CamerasBecomePerspectiveCamerasWithZNearBelowZFar()
        {
            var gltf = Host.Json("stand.json", new Options { ExportCameras = true });
            Assert.Equal(2, gltf["cameras"].Count());
            // Each camera needs 0 < znear < zfar.
            Assert.All(gltf["cameras"], c => Assert.True((float)c["perspective"]["znear"] > 0 && (float)c["perspective"]["znear"] < (float)c["perspective"]["zfar"]));
            var front = Node(gltf, "Front");
            Assert.Equal("Front", (string)gltf["cameras"][(int)front["camera"]]["name"]);
            // The camera node carries the camera's position.
            Assert.Equal(new[] { 0.1f, 0.05f, 1f }, front["translation"].ToObject<float[]>());
        }

        [Fact]
        public void MotionStudyBecomesAnAnimationOfTheMovingComponent()
        {
            var animation = Host.Load("stand.json", new Options { ExportAnimations = true }).LogicalAnimations.Single();
            var translation = animation.Channels.Single(c => c.TargetNode.Name == "Pair-1@Default" && c.TargetNodePath == PropertyPath.translation);
            var keys = translation.GetTranslationSampler().GetLinearKeys().ToArray();
            // Keys come every 0.5 s from 0 to 2. The last translation has Y 0.25, and the last
            // rotation has Y 0.7071068, sin 45°, a 90° turn about Y.
            Assert.Equal(new[] { 0f, 0.5f, 1f, 1.5f, 2f }, keys.Select(k => k.Key).ToArray());
            Assert.Equal(0.25f, keys.Last().Value.Y, 5);
            var rotation = animation.Channels.Single(c => c.TargetNode.Name == "Pair-1@Default" && c.TargetNodePath == PropertyPath.rotation);
            Assert.Equal(0.7071068f, rotation.GetRotationSampler().GetLinearKeys().Last().Value.Y, 5);
            // Base-1 does not move, so it gets no channel.
            Assert.DoesNotContain(animation.Channels, c => c.TargetNode.Name == "Base-1@Default");
        }
    }
}
