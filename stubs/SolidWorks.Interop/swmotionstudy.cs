// Plain stand-in for the SolidWorks host's motion studies (swmotionstudy): keyed component transforms from the model file.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SolidWorks.Interop.sldworks;

namespace SolidWorks.Interop.swmotionstudy
{
    public class MotionStudyManager
    {
        internal List<MotionStudy> studies;

        public int GetMotionStudyCount() => studies.Count;

        public object GetMotionStudyNames() => studies.Select(s => s.Name).ToArray();

        public MotionStudy GetMotionStudy(string name) => studies.FirstOrDefault(s => s.Name == name);

        public void ReleaseMotionStudy(string name) { }
    }

    public class MotionStudy
    {
        public class Key
        {
            public double Time { get; set; }
            public double[] Transform { get; set; }
        }

        [JsonProperty] double duration;
        [JsonProperty] Dictionary<string, Key[]> keys = new Dictionary<string, Key[]>();
        internal AssemblyDoc assembly;
        bool active;

        public string Name { get; set; }

        public double GetDuration() => duration;

        public bool IsActive() => active;

        public bool Activate() => active = true;

        /// <summary>
        /// Calculate does nothing in this stub, whereas SolidWorks runs the motion study's
        /// calculation.
        /// </summary>
        public void Calculate() { }

        /// <summary>
        /// IsPlaying always returns false here, whereas SolidWorks reports whether the study is
        /// currently playing.
        /// </summary>
        public bool IsPlaying() => false;

        /// <summary>Moves every keyed component (keyed by its name) to its transform at the given time.</summary>
        public void SetTime(double time)
        {
            foreach (var component in assembly.AllComponents())
                component.motion = keys.TryGetValue(component.Name2, out var k) ? At(k.OrderBy(x => x.Time).ToArray(), time) : null;
        }

        static double[] At(Key[] k, double time)
        {
            int i = 0;
            while (i < k.Length - 2 && time > k[i + 1].Time) i++;
            if (k.Length == 1 || time <= k[i].Time) return k[i].Transform;
            double f = System.Math.Min(1, (time - k[i].Time) / (k[i + 1].Time - k[i].Time));
            return k[i].Transform.Select((v, j) => v + (k[i + 1].Transform[j] - v) * f).ToArray();
        }
    }
}
