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
			// The order comes first: the views read it when the active process changes.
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
				var tNext = tProcesses.Count > 1 ? tProcesses[tIndex > 0 ? tIndex - 1 : 1] : null;
				OrderEditingInfo.ActiveOrder = tNext?.Order;
				OrderEditingInfo.ActiveProcess = tNext;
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
