using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IUserFocusService
	{
		OrderEditing OrderEditingInfo { get; }

		void EditOrder(OrderBase p);

		void SelectOrder(OrderBase p);

		OrderEditProcess OrderToProcess(OrderBase p);

		void StopOrderEditProcess(OrderEditProcess p);
	}
}
