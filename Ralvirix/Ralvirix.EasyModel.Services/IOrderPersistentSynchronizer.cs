using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IOrderPersistentSynchronizer
	{
		void WriteOutputGeometry(OrderPrintCreatable p);

		void WriteScan(OrderBase p, int typeId);

		void WriteOrder(OrderBase pFor);

		string OrderFolderPath(OrderBase p);
	}
}
