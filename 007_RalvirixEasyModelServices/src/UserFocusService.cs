using System.Linq;
using Prism.Events;
using Ralvirix.EasyModel.Models;
using Ralvirix.Environment.Events;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// Which orders are edited (one process each) and which one is active. Stopping a process, also on its
	/// own request (Save), saves its order.
	/// </summary>
	public class UserFocusService : IUserFocusService
	{
		protected IUserService _UserService;
		protected ISerializationService _SerializationService;

		public UserFocusService(IUserService userService, ISerializationService serializationService, IEventAggregator eventAggregator)
		{
			_UserService = userService;
			_SerializationService = serializationService;

			eventAggregator.GetEvent<ObliterateConfidentialData>().Subscribe(OnObliterateConfidentialData);
			// The active order follows the active process, however it is chosen, before the views hear of it.
			OrderEditingInfo.ActiveProcessWillChange += (pOld, pNew) => OrderEditingInfo.ActiveOrder = pNew?.Order;
		}

		public OrderEditing OrderEditingInfo { get; } = new OrderEditing();

		public OrderEditProcess OrderToProcess(OrderBase p)
		{
			return OrderEditingInfo.Processes.FirstOrDefault(pProcess => pProcess.Order == p);
		}

		public void SelectOrder(OrderBase p)
		{
			OrderEditingInfo.ActiveOrder = p;
		}

		public void EditOrder(OrderBase p)
		{
			var tProcess = OrderToProcess(p);
			if (tProcess == null)
			{
				tProcess = new OrderEditProcess(p);
				tProcess.StopRequest += StopOrderEditProcess;
				OrderEditingInfo.Processes.Add(tProcess);
			}
			// Also when its process is already the active one.
			OrderEditingInfo.ActiveOrder = p;
			OrderEditingInfo.ActiveProcess = tProcess;
		}

		/// <summary>
		/// An active process hands over to its neighbour. A process that is not running (or null) is ignored.
		/// </summary>
		public void StopOrderEditProcess(OrderEditProcess p)
		{
			var tProcesses = OrderEditingInfo.Processes;
			int tIndex = tProcesses.IndexOf(p);
			if (tIndex < 0) return;

			p.StopRequest -= StopOrderEditProcess;
			if (OrderEditingInfo.ActiveProcess == p)
			{
				OrderEditingInfo.ActiveProcess = tProcesses.Count > 1 ? tProcesses[tIndex > 0 ? tIndex - 1 : 1] : null;
			}
			tProcesses.Remove(p);

			p.Order.IsDirty = true;
			if (_UserService.AuthenticationInfo.IsAuthenticated)
				_SerializationService.CreateSnapshot(UserService.SnapshotPath(_UserService));
		}

		protected virtual void OnObliterateConfidentialData()
		{
			OrderEditingInfo.ActiveOrder = null;
			OrderEditingInfo.ActiveProcess = null;
			foreach (var tProcess in OrderEditingInfo.Processes)
			{
				tProcess.StopRequest -= StopOrderEditProcess;
			}
			OrderEditingInfo.Processes.Clear();
		}
	}
}
