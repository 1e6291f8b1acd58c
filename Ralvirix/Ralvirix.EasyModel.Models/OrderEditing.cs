/*
 * Tracks the active order, the list of edit processes, and which process and edit tool are active.
 * It keeps the active tool in step with the active process's EditTool in both directions.
 * Replacing the active process fires a will-change event before the swap and a changed event after
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using at2.DotNet;

namespace Ralvirix.EasyModel.Models
{
  public class OrderEditing : ModelBase
  {
    private OrderBase _ActiveOrder = null;
    public OrderBase ActiveOrder
    {
      get { return _ActiveOrder; }
      set
      {
        this.SetProperty(ref _ActiveOrder, value);
      }
    }


    public event Action<OrderEditProcess, OrderEditProcess> ActiveProcessWillChange;
    public event Action<OrderEditProcess, OrderEditProcess> ActiveProcessChanged;

    private OrderEditProcess _ActiveProcess = null;
    public OrderEditProcess ActiveProcess
    {
      get { return _ActiveProcess; }
      set
      {
        // The will-change event fires before the field is updated, for any differing value. The
        // changed event fires only if SetProperty actually stored the new value.
        OrderEditProcess tOldValue = _ActiveProcess;
        if (!object.Equals(tOldValue, value))
        {
          ActiveProcessWillChange?.Invoke(tOldValue, value);
        }

        if (!this.SetProperty(ref _ActiveProcess, value))
        {
          return;
        }
        ActiveProcessChanged?.Invoke(tOldValue, value);
      }
    }

    protected EditToolBase _ActiveEditTool = null;

    public ObservableCollection<OrderEditProcess> Processes { get; } = new ObservableCollection<OrderEditProcess>();

    public OrderEditing()
    {
      ActiveProcessChanged += OnActiveProcessChanged;
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      // Pushes a new active tool into the active process. The process's change then comes back
      // through OnActiveProcessPropertyChanged, and the round trip ends because setting the same
      // tool again is not a change.
      if (e.PropertyName == nameof(ActiveEditTool) && ActiveProcess != null)
      {
        ActiveProcess.EditTool = ActiveEditTool;
      }
      base.OnPropertyChanged(e);
    }




    /// <summary>
    /// Only the outgoing and incoming tools have IsActive toggled, and only when the value really
    /// changes.
    /// </summary>
    public EditToolBase ActiveEditTool { get {
        return _ActiveEditTool;
      }
      set {
        EditToolBase tOldTool = _ActiveEditTool;
        if (!this.SetProperty(ref _ActiveEditTool, value))
        {
          return;
        }
        if (tOldTool != null)
        {
          tOldTool.IsActive = false;
        }
        if(value != null)
        {
          value.IsActive = true;
        }
      }
    }

    private void OnActiveProcessChanged(OrderEditProcess arg1, OrderEditProcess arg2)
    {
      // Takes the tool from the new process, then moves the property subscription from the old
      // process to the new one, so later EditTool changes on the active process update
      // ActiveEditTool.
      ActiveEditTool = arg2?.EditTool;
      arg1.SubscribeItemPropertyChanged(arg2, OnActiveProcessPropertyChanged);

    }

    private void OnActiveProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(ActiveProcess.EditTool))
      {
        ActiveEditTool = ActiveProcess?.EditTool;
      }
    }
  }
}
