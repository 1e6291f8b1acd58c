using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IOrderToRalvirixStaffService
	{
		string CreateDocumentText(OrderMinimum pFor);
	}
}
