using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using at2.DotNet;
using Ralvirix.EasyModel.Models;
using Ralvirix.Models;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// Sends an order: its files, then the document for the staff, one upload each, under the order's
	/// exchange id. The progress runs once from 0 to 1 over all uploads.
	/// </summary>
	public class OutboxService : IOutboxService
	{
		public const string DOCUMENT_FILE_NAME = "Auftrag.txt";

		protected ISharePointService _SharePointService;
		protected IOrderToRalvirixStaffService _OrderToRalvirixStaffService;
		protected IOrderPersistentSynchronizer _OrderPersistentSynchronizer;

		public OutboxService(ISharePointService sharePointService, IOrderToRalvirixStaffService orderToRalvirixStaffService, IOrderPersistentSynchronizer orderPersistentSynchronizer)
		{
			_SharePointService = sharePointService;
			_OrderToRalvirixStaffService = orderToRalvirixStaffService;
			_OrderPersistentSynchronizer = orderPersistentSynchronizer;
		}

		public Task SendOrderWithFilesAsync(OrderMinimum pOrder, IProgress<ProgressUpdateValueBase> pProgress)
		{
			return SendAsync(pOrder, () => pOrder.Files, pProgress);
		}

		/// <summary>
		/// The output geometries are written to the order folder first and sent beside the files.
		/// </summary>
		public Task SendOrderWithDesignOutputAsync(OrderPrintCreatable pOrder, IProgress<ProgressUpdateValueBase> pProgress)
		{
			return SendAsync(pOrder, () =>
			{
				_OrderPersistentSynchronizer.WriteOutputGeometry(pOrder);
				var tFolder = _OrderPersistentSynchronizer.OrderFolderPath(pOrder);
				return pOrder.Files.Concat(pOrder.DesignOutputGeometries.Select(p => new FileMeta(Path.Combine(tFolder, p.Item2.Path))));
			}, pProgress);
		}

		protected async Task SendAsync(OrderMinimum pOrder, Func<IEnumerable<FileMeta>> pFiles, IProgress<ProgressUpdateValueBase> pProgress)
		{
			pOrder.IsBeingSent = true;
			try
			{
				// Set first, as the document names it.
				pOrder.SentTime = DateTime.Now;
				var tUploads = pFiles().Select(p => Tuple.Create<FileMeta, Func<Stream>>(p, () => File.OpenRead(p.PathAbsolute))).ToList();
				var tDocument = Encoding.UTF8.GetBytes(_OrderToRalvirixStaffService.CreateDocumentText(pOrder));
				tUploads.Add(Tuple.Create<FileMeta, Func<Stream>>(new FileMeta(DOCUMENT_FILE_NAME), () => new MemoryStream(tDocument)));

				for (int i = 0; i < tUploads.Count; i++)
				{
					int tDone = i;
					using (var tStream = tUploads[i].Item2())
					{
						await _SharePointService.UploadOrderFile(pOrder.ExchangeId, new TargetFile { Meta = tUploads[i].Item1, ContentStream = tStream },
							new Progress(p => pProgress?.Report(new ProgressUpdateValueBase { FractionDone = (tDone + p.FractionDone) / tUploads.Count })));
					}
				}

				pOrder.IsSent = true;
				pOrder.IsDirty = true;
			}
			catch
			{
				pOrder.SentTime = DateTime.MinValue;
				throw;
			}
			finally
			{
				pOrder.IsBeingSent = false;
			}
		}
	}
}
