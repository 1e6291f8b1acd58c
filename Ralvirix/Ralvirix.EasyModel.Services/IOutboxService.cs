using System;
using System.Threading.Tasks;
using at2.DotNet;
using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IOutboxService
	{
		Task SendOrderWithFilesAsync(OrderMinimum pOrder, IProgress<ProgressUpdateValueBase> pProgress);

		Task SendOrderWithDesignOutputAsync(OrderPrintCreatable pOrder, IProgress<ProgressUpdateValueBase> pProgress);
	}
}
