/*
 * Gathers motion-study animation data from an open assembly so it can be exported with glTF nodes.
 * TryCollectMotionStudies walks the assembly's motion studies in turn, activating and calculating
 * each, then hands the assembly's components to a new MotionExporter and keeps those exporters
 * that produced sample times. ExportNodes only has an effect after collection, since it asks each
 * kept exporter to build its id index against the given nodes. The collected list is shared state
 * across calls.
 */
using System.Collections.Generic;
using App.MotionExport;
using log4net;
using CALVINEX.Export.Lib;
using CALVINEX.GltfExport;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;

namespace MotionStudyExport
{
    internal class MotionStudyCollector
    {
        /// <summary>
        /// Logger bound to the export's log4net repository rather than the default one.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(Const.Log4NetRepositoryName, typeof(MotionStudyCollector));

        /// <summary>
        /// Filled by TryCollectMotionStudies and read by ExportNodes and CollectedItems; the same
        /// list instance is returned, so callers see later additions.
        /// </summary>
        private readonly List<MotionExporter> motionExporters;

        public MotionStudyCollector()
        {
            motionExporters = new List<MotionExporter>();
        }

        public List<MotionExporter> CollectedItems()
        {
            return motionExporters;
        }

        /// <summary>
        /// Does nothing if no studies have been collected yet.
        /// </summary>
        public void ExportNodes(GltfNodes nodes)
        {
            foreach (var item in motionExporters)
            {
                item.BuildIdIndex(nodes);
            }
        }

        /// <summary>
        /// Returns false only when the manager, a study, activation or motion reading fails; a
        /// non-assembly document, an assembly without studies, or an exporter with no samples all
        /// return true.
        /// </summary>
        public bool TryCollectMotionStudies(IModelDoc2 modelDoc, Options options)
        {
            if (modelDoc.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                log.Error("No ASM opened");
                return true;
            }
            MotionStudyManager motionStudyManager = modelDoc.Extension.GetMotionStudyManager() as MotionStudyManager;
            if (motionStudyManager == null)
            {
                log.Error("No motion manager");
                return false;
            }
            if (motionStudyManager.GetMotionStudyCount() == 0)
            {
                log.Warn("No motion studies found");
                return true;
            }
            string[] studyNames = (string[])motionStudyManager.GetMotionStudyNames();
            try
            {
                foreach (string studyName in studyNames)
                {
                    MotionStudy motionStudy = motionStudyManager.GetMotionStudy(studyName);
                    if (motionStudy == null)
                    {
                        log.Error($"The Motion Analysis {studyName} is null");
                        return false;
                    }
                    // Activate is only attempted when the study is not already active.
                    if (!motionStudy.IsActive() && !motionStudy.Activate())
                    {
                        log.Error($"The Motion Analysis {studyName} could not be activated");
                        return false;
                    }
                    log.Info("Calculating the motion analysis");
                    motionStudy.Calculate();
                    // Spins without sleeping until the study stops playing, so the calculated
                    // results are ready before they are read.
                    while (motionStudy.IsPlaying())
                    {
                    }
                    log.Info("The motion analysis is calculated");
                    AssemblyDoc assemblyDoc = modelDoc as AssemblyDoc;
                    // The component list is rebuilt for each study from the same assembly.
                    object[] components = (object[])assemblyDoc.GetComponents(false);
                    List<Component2> componentList = new List<Component2>();
                    for (int i = 0; i < components.Length; i++)
                    {
                        Component2 component = (Component2)components[i];
                        log.Info($"Found component {component.Name2}");
                        componentList.Add(component);
                    }
                    log.Info($"The motion analysis {studyName} has frequency {motionStudy.GetDuration()}");
                    // A study whose duration is zero or negative is skipped without creating an
                    // exporter.
                    if (motionStudy.GetDuration() <= 0.0)
                    {
                        continue;
                    }
                    log.Info("Reading the motion data");
                    MotionExporter item = new MotionExporter();
                    if (!item.ExportMotion(motionStudy, componentList, options))
                    {
                        log.Error("Reading the motion data failed");
                        return false;
                    }
                    // Returning here ends the loop, so studies after this one are not collected
                    // and this exporter is not kept.
                    if (item.sampleTimes.Count == 0)
                    {
                        log.Error("Found a motion animation with no links. This is an error");
                        return true;
                    }
                    motionExporters.Add(item);
                }
                return true;
            }
            finally
            {
                // Runs on every exit from the loop, including the early returns inside it.
                motionStudyManager.ReleaseMotionStudy("Default");
            }
        }
    }
}
