/*
 * Mirrors the order list onto disk: each order gets one folder under the user's working path,
 * named by its FixedUniqueId, with the order serialized to exchange.json inside it. It is driven
 * by events rather than direct calls. Adding or removing orders creates or deletes folders, and
 * adding or removing an order's files copies files in or deletes them. Snapshot events write dirty
 * orders out or reload every folder into the order service. Both collection handlers do nothing
 * while the user is not authenticated, and each file-system step reports its own exception so one
 * failure does not stop the rest.
 */
using Ralvirix.Models;
using Ralvirix.Models.Operations;
using Ralvirix.EasyModel.Models;
using System;
using System.Collections.Specialized;
using System.IO;
using at2.DotNet;
using Prism.Events;
using System.Linq;

namespace Ralvirix.EasyModel.Services
{
	public class OrderPersistentSynchronizer : IOrderPersistentSynchronizer
	{
		protected IUserService _UserService;
		protected ISerializationService _SerializationService;
		protected IUserFocusService _UserFocusService;
		protected IOrderService _OrderService;

		public const string ORDER_EXCHANGE_FILE_NAME = "exchange.json";

		public void WriteOutputGeometry(OrderPrintCreatable p)
		{
			foreach (var kv in p.DesignOutputGeometries)
			{
				// Item2's Path is combined with the order folder, so a relative path lands inside
				// that folder while a rooted path replaces the folder entirely.
				PolyhedronExchange.Export(kv.Item1, new FileMeta(Path.Combine(OrderFolderPath(p), kv.Item2.Path)), "stlb");
			}
		}

		public OrderPersistentSynchronizer(IOrderService orderService, IUserFocusService userFocusService, IUserService userService, ISerializationService serializationService, IEventAggregator eventAggregator)
		{
			_UserService = userService;
			_SerializationService = serializationService;
			_OrderService = orderService;
			_UserFocusService = userFocusService;

			eventAggregator.GetEvent<CreateSnapshotEvent>().Subscribe(OnCreateSnapshot);
			eventAggregator.GetEvent<RestoreFromSnapshotEvent>().Subscribe(OnRestoreFromSnapshot);

			orderService.OrdersChanged += OnOrdersChanged;
			userFocusService.OrderEditingInfo.ActiveProcessWillChange += OnBeforeActiveProcessChanged;
		}

		protected void OnFileRemoved(OrderBase pOnOrder, FileMeta pFile)
		{
			try
			{
				ExceptionErrorHandling.Require(File.Exists(pFile.Path), "File exists");

				// Both sides are made absolute before the prefix test, so a relative file path
				// resolved against the current directory can be compared with the order folder;
				// files outside it are left untouched.
				var orderFolderPathNormalized = Path.GetFullPath(OrderFolderPath(pOnOrder));

				ExceptionErrorHandling.Require(pFile.PathAbsolute.StartsWith(orderFolderPathNormalized), "file is in order folder");

				File.Delete(pFile.Path);
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}
		protected void OnFileAdded(OrderBase pOnOrder, FileMeta pFile)
		{
			try
			{
				ExceptionErrorHandling.Require(Directory.Exists(OrderFolderPath(pOnOrder)), "Order folder exists");
				CollectFile(pFile, OrderFolderPath(pOnOrder));
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		protected void CollectFile(FileMeta pFile, string pDestinationFolderPath)
		{
			// On a name clash the file name gets one more leading underscore per attempt, e.g.
			// scan.stl, then _scan.stl, then __scan.stl, so the copy never lands on an existing
			// file.
			var destinationPathFull = Path.Combine(pDestinationFolderPath, pFile.FileName);

			var infix = "";
			while (File.Exists(destinationPathFull))
			{
				infix += "_";
				destinationPathFull = Path.Combine(pDestinationFolderPath, infix + pFile.FileName);
			}
			// The file entry is repointed at the copy, stored relative to the current directory,
			// so a later removal deletes the copy and not the source.
			pFile.Path = Path.GetRelativePath(".", pFile.Copy(destinationPathFull, true).Path);
		}

		private void OnRestoreFromSnapshot(SnapshotBundle obj)
		{
			try
			{
				// Only load orders with same credentials
				foreach (var orderDir in Directory.EnumerateDirectories(_UserService.WorkingPath))
				{
					if (File.Exists(Path.Combine(orderDir, ORDER_EXCHANGE_FILE_NAME)))
					{
						try
						{
							var order = _SerializationService.FileToObject<OrderBase>(orderDir, ORDER_EXCHANGE_FILE_NAME);
							ExceptionErrorHandling.Require(order, "Order successfully deserialized");

							var orderDirName = Path.GetFileName(orderDir);
							// A folder whose name differs from the deserialized id is renamed to
							// match, unless a folder with that name already exists, because
							// OrderFolderPath always derives the location from FixedUniqueId.
							if (orderDirName != order.FixedUniqueId)
							{
								var destinationPathFull = OrderFolderPath(order);
								if (!Directory.Exists(destinationPathFull))
								{
									Directory.Move(orderDir, destinationPathFull);
								}
							}

							// Paths are rebuilt from file names before the order is added, since
							// adding raises OrdersChanged and later file removals check that paths
							// lie inside the order folder; orders that are not OrderMinimum are
							// skipped by the null check.
							ReassignFilePaths(order as OrderMinimum);
							_OrderService._AddOrderSkipRegister(order);
						}
						catch (Exception ex)
						{
							ex.DealMessageError();
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		protected void ReassignFilePaths(OrderMinimum p)
		{
			if (p == null) return;

			foreach (var file in p.Files)
			{
				file.Path = Path.Combine(OrderFolderPath(p), file.FileName);
			}
		}

		private void OnBeforeActiveProcessChanged(OrderEditProcess oldValue, OrderEditProcess newValue)
		{
			// The order being left is written before the switch, and the one being entered is
			// flagged dirty so the next snapshot writes it.
			if (oldValue?.Order != null) WriteOrder(oldValue.Order);
			if (newValue?.Order == null) return;
			newValue.Order.IsDirty = true;
		}

		private void OnCreateSnapshot(SnapshotBundle obj)
		{
			// write every dirty order, and every order still open in an edit process
			var dirties = _OrderService.Orders.Where(pOrder => pOrder.IsDirty || _UserFocusService.OrderEditingInfo.Processes.Any(pProcess => pProcess.Order == pOrder));
			foreach (var dirty in dirties)
			{
				WriteOrder(dirty);
			}
		}

		public void WriteScan(OrderBase p, int typeId)
		{

		}
		public void WriteOrder(OrderBase pFor)
		{
			try
			{
				ExceptionErrorHandling.Require(pFor, "pFor");

				_SerializationService.ObjectToFile(pFor, OrderFolderPath(pFor), ORDER_EXCHANGE_FILE_NAME);

				// Only reached when the write succeeded, so a failed write leaves the order dirty
				// for the next snapshot.
				pFor.IsDirty = false;
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		private void OnOrdersChanged(NotifyCollectionChangedEventArgs obj)
		{
			if (!_UserService.AuthenticationInfo.IsAuthenticated) return;

			obj.ForEachOldNew<OrderBase>(
				(pOld) =>
				{
					if (pOld is OrderMinimum om)
					{
						om.FilesChanged -= OnOrderFilesChanged;
					}
					// Removing an order deletes its folder recursively, including exchange.json
					// and every collected file.
					RemoveDirectoryFor(pOld);
				},
				(pNew) =>
				{
					// The folder is created before FilesChanged is hooked, because OnFileAdded
					// requires the folder to exist.
					CreateDirectoryFor(pNew);

					if (pNew is OrderMinimum om)
					{
						om.FilesChanged += OnOrderFilesChanged;
					}
				});
		}

		protected void OnOrderFilesChanged(OrderMinimum pSender, NotifyCollectionChangedEventArgs pArgs)
		{
			if (!_UserService.AuthenticationInfo.IsAuthenticated) return;

			pArgs.ForEachOldNew<FileMeta>(
				(pOld) => { OnFileRemoved(pSender, pOld); },
				(pNew) => { OnFileAdded(pSender, pNew); });
		}

		protected void RemoveDirectoryFor(OrderBase pOrder)
		{
			try
			{
				Directory.Delete(OrderFolderPath(pOrder), true);
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		protected void CreateDirectoryFor(OrderBase pOrder)
		{
			try
			{
				if (!Directory.Exists(OrderFolderPath(pOrder)))
					Directory.CreateDirectory(OrderFolderPath(pOrder));
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		public string OrderFolderPath(OrderBase p)
		{
			return Path.Combine(_UserService.WorkingPath, p.FixedUniqueId);
		}
	}
}
