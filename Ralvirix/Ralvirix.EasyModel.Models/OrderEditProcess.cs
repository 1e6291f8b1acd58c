/*
 * Wraps one order for editing. It holds the previewed file, the edit tool, a stage, command
 * processors, and helper geometries loaded from the order's occlusion and abutment scans. Setting
 * HasGeometries to true imports those scans into AlignmentHelperObjects, and setting it to false
 * clears them; either way the flag is passed on to the order when it supports geometries.
 * OcclusionCombinedObject merges the loaded occlusion geometries into a new mesh on each read.
 */
using at2.DotNet;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralvirix.EasyModel.Models
{
  [System.Runtime.Serialization.DataContract()]
  public class OrderEditProcess : ModelBase, IHasCache, IHaveGeometries
  {

    public OrderEditProcess(OrderBase order)
    {
      _OrderRef.Data = order;
    }

    public OrderBase Order
    {
      get { return _OrderRef.Data; }
    }

    public event Action<OrderEditProcess> StopRequest;


    /// <summary>
    /// Allow parents to request stopping
    /// </summary>
    public void RequestStop()
    {
      // With no subscriber the call does nothing; subscribed owners decide what stopping means.
      StopRequest?.Invoke(this);
    }


    private Ralvirix.Models.FileMeta _PreviewedFile = null;
    public Ralvirix.Models.FileMeta PreviewedFile
    {
      get { return _PreviewedFile; }
      set
      {
        this.SetProperty(ref _PreviewedFile, value);
      }
    }

    private EditToolBase _EditTool = null;
    public EditToolBase EditTool
    {
      get { return _EditTool; }
      set { this.SetProperty(ref _EditTool, value); }
    }

    /// <summary>
    /// Combined geometries with <see cref="AlignmentHelperObjects"/>.
    /// </summary>
    public PhysicalGeometry OcclusionCombinedObject
    {
      get
      {
        // Returns null when the order is not an OrderConfigurable or has no occlusion files. Files
        // without a loaded helper geometry are skipped, so before geometries are loaded the result
        // is an empty mesh rather than null. Missing normals are computed from the geometry
        // itself.
        Ralvirix.Models.FileMeta[] tFiles = (Order as OrderConfigurable)?.OcclusionFiles.ToArray();
        if (tFiles == null)
        {
          return null;
        }
        if (tFiles.Length == 0)
        {
          return null;
        }
        var tFullModel = new HelixToolkit.SharpDX.Core.MeshBuilder(true, false, false);
        foreach (Ralvirix.Models.FileMeta tOcclusionFile in tFiles)
        {
          if (AlignmentHelperObjects.TryGetValue(tOcclusionFile, out PhysicalGeometry tGeometry))
          {
            tFullModel.Append(tGeometry.Geometry.Positions, tGeometry.Geometry.TriangleIndices, 
              tGeometry.Geometry.Normals ?? HelixToolkit.SharpDX.Core.MeshGeometryHelper.CalculateNormals(tGeometry.Geometry), null);
          }
        }
        

        return new PhysicalGeometry(tFullModel.ToMeshGeometry3D());
      }
    }

    [System.Runtime.Serialization.DataMember(Name = "order-ref")]
    private PersistentReference<OrderBase> _OrderRef = new PersistentReference<OrderBase>();

    /// <summary>
    /// Helper objects added to scans.
    /// </summary>
    public IDictionary<Ralvirix.Models.FileMeta, PhysicalGeometry> AlignmentHelperObjects { get; } = new Dictionary<Ralvirix.Models.FileMeta, PhysicalGeometry>();

    /// <summary>
    /// Values for Stage; a new process starts in the overview stage.
    /// </summary>
    public const int STAGE_OVERVIEW = 0;
    public const int STAGE_PRINT_CREATION = 1;
    private int _Stage = STAGE_OVERVIEW;
    public int Stage
    {
      get { return _Stage; }
      set
      {
        this.SetProperty(ref _Stage, value);
      }
    }

    private IDictionary<object, CommandProcessor> _CommandProcessors = new Dictionary<object, CommandProcessor>();

    private bool _HasGeometries = false;
    public bool HasGeometries
    {
      get { return _HasGeometries; }
      set
      {
        this.SetProperty(ref _HasGeometries, value, OnHasGeometriesChanged);
      }
    }

    private void OnHasGeometriesChanged(bool arg1, bool arg2)
    {
      // Imports run only for OrderPrintCreatable orders. The indexer overwrites any entry already
      // stored for a file, so loading again replaces geometries instead of adding duplicates. Any
      // other order type gets no helper objects but still receives the flag below.
      if (arg2)
      {
        OrderPrintCreatable tOrderAsPrintCreatable = Order as OrderPrintCreatable;
        if (tOrderAsPrintCreatable != null)
        {
          var tTargetFiles = tOrderAsPrintCreatable.OcclusionFiles.Concat(tOrderAsPrintCreatable.AbutmentFiles).ToArray();

          foreach (Ralvirix.Models.FileMeta tMeta in tTargetFiles)
          {
            var tGeometry = Ralvirix.Models.Operations.PolyhedronExchange.Import(tMeta);
            AlignmentHelperObjects[tMeta] = new PhysicalGeometry(tGeometry);
          }
        }
      }
      else
      {
        AlignmentHelperObjects.Clear();
      }

      IHaveGeometries tOrderWithGeometries = Order as IHaveGeometries;
      if (tOrderWithGeometries != null)
      {
        tOrderWithGeometries.HasGeometries = arg2;
      }

    }

    public void ClearCache(int variant = 0)
    {
      (Order as IHasCache)?.ClearCache();
    }

    private EditToolBase _PrintCreationNavigation = null;
    public EditToolBase PrintCreationNavigation
    {
      get { return _PrintCreationNavigation; }
      set
      {
        this.SetProperty(ref _PrintCreationNavigation, value, OnPrintCreationNavigationChanged);
      }
    }

    private void OnPrintCreationNavigationChanged()
    {
      // Any command processors collected so far are dropped whenever the print-creation navigation
      // tool is replaced.
      CommandProcessors.Clear();
    }

    public IDictionary<object, CommandProcessor> CommandProcessors
    {
      get { return _CommandProcessors; }
      protected set { this.SetProperty(ref _CommandProcessors, value); }
    }




  }
}
