/*
 * Samples a motion study at fixed time steps and records one transform curve per component, keyed
 * by name and configuration, then drops curves that never leave their time-zero value.
 * ExportMotion drives the study's clock and fills curvesByPath and sampleTimes. BuildIdIndex must
 * run afterwards, because curvesByPath stays null until ExportMotion runs, and it re-keys the
 * surviving curves by scene node index into CurvesByNodeId.
 */
using log4net;
using log4net.Config;
using CALVINEX.Export.Lib;
using CALVINEX.GltfExport;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace App.MotionExport
{
    class MotionExporter
    {
        static readonly ILog log = LogManager.GetLogger(CALVINEX.Export.Lib.Const.Log4NetRepositoryName, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        Dictionary<string, Curves.CurveTable> curvesByPath;
        public Dictionary<int, Curves.CurveTable> CurvesByNodeId;
        /// <summary>
        /// Shared time axis with one entry per step. For example, a duration of 1.0 and a step of
        /// 0.25 give 0, 0.25, 0.5, 0.75 and 1.0.
        /// </summary>
        public List<double> sampleTimes;

        string name;
        public MotionExporter()
        {
            CurvesByNodeId = new Dictionary<int, Curves.CurveTable>();
        }
        public string GetName()
        {
            return name;
        }
        private void SetName(string value)
        {
            name = value;
        }
        /// <summary>
        /// Call after ExportMotion, once the nodes have their indices. Paths with no node are
        /// skipped, and a repeated node makes Add throw.
        /// </summary>
        public void BuildIdIndex(GltfNodes nodes)
        {
            GltfNode node = null;
            foreach (var nodePath in curvesByPath.Keys)
            {
                node = nodes.GetNode(nodePath);
                if (node != null)
                {
                    CurvesByNodeId.Add(node.Index, curvesByPath[nodePath]);
                }
            }
        }

        public bool ExportMotion(SolidWorks.Interop.swmotionstudy.MotionStudy motionStudy, List<SolidWorks.Interop.sldworks.Component2> components, CALVINEX.Export.Lib.Options options)
        {
            SetName(motionStudy.Name);

            double endTime = motionStudy.GetDuration();
            log.Info(string.Format("EndTime:{0}", endTime));

            curvesByPath = new Dictionary<string, Curves.CurveTable>();
            sampleTimes = new List<double>();
            double time = 0;
            string path;
            Curves.CurveTable curve;
            // Reused for every parented component. Only its out value from Invert is read.
            Matrix4x4 invertParent = default(Matrix4x4);
            // The end time is included, and time grows by repeated addition, so rounding can
            // decide whether a sample near endTime is taken.
            while (time <= endTime)
            {
                log.Info(string.Format("Time:{0}", time));

                sampleTimes.Add(time);
                // Moves the study to this time so the transforms read below reflect the animated
                // pose.
                motionStudy.SetTime(time);
                foreach (var component in components)
                {
                    // Keyed like the scene node ids, so parts with the same name and configuration
                    // share one curve table.
                    path = component.Name2 + "@" + component.ReferencedConfiguration;

                    curve = new Curves.CurveTable();
                    if (curvesByPath.ContainsKey(path))
                    {
                        curve = curvesByPath[path];
                    }
                    else
                    {
                        curvesByPath.Add(path, curve);
                    }
                    if (component.GetParent() != null)
                    {
                        // Parented components store a pose relative to the parent. With
                        // System.Numerics row vectors, target times inverse(parent) removes the
                        // parent's total transform.
                        Matrix4x4 target = MatrixHelper.ToMatrix4x4((double[])component.GetTotalTransform(true).ArrayData);
                        Matrix4x4.Invert(MatrixHelper.ToMatrix4x4((double[])component.GetParent().GetTotalTransform(true).ArrayData), out invertParent);
                        Matrix4x4 local = Matrix4x4.Multiply(target, invertParent);
                        curve.Add(time, ToTransformArray(local));
                    }
                    else
                    {
                        // Root components store the raw ArrayData unchanged.
                        curve.Add(time, (double[])component.GetTotalTransform(true).ArrayData);
                    }
                }

                time = time + options.ExportAnimationTimeStep;
            }

            // reset time
            motionStudy.SetTime(0);

            //prune
            foreach (var prunePath in curvesByPath.Keys.ToArray())
            {
                if (curvesByPath.ContainsKey(prunePath))
                {
                    Curves.CurveTable samples = curvesByPath[prunePath];
                    double[] initValue = null;
                    bool keep = false;
                    foreach (var key in samples.Keys)
                    {
                        if (key == 0)
                        {
                            initValue = samples[key];
                        }
                        else
                        {
                            // Compares element by element against the time-zero sample. While
                            // initValue is still null, any array compares unequal, so the curve is
                            // kept.
                            if (!StructuralComparisons.StructuralEqualityComparer.Equals(samples[key], initValue))
                            {
                                keep = true;
                                break;
                            }
                        }
                    }
                    if (!keep)
                    {
                        // A component that never moves gets no curve and later no entry in
                        // CurvesByNodeId.
                        curvesByPath.Remove(prunePath);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Produces the 16-value order used for root samples: the rows of the 3x3 rotation, then
        /// M41 to M43, M44, and M14, M24, M34. This lets both kinds of samples be read the same
        /// way.
        /// </summary>
        private double[] ToTransformArray(Matrix4x4 m)
        {
            return new double[] { m.M11, m.M12, m.M13,
                m.M21, m.M22, m.M23,
                m.M31, m.M32, m.M33,
                m.M41, m.M42, m.M43, m.M44,
                m.M14, m.M24, m.M34 };
        }
    }
}
