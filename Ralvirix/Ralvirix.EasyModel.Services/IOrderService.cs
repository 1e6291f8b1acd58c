using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IOrderService
	{
		ReadOnlyObservableCollection<OrderBase> Orders { get; }

		event Action<NotifyCollectionChangedEventArgs> OrdersChanged;

		void RegisterOrder(OrderBase p);

		void RemoveOrder(OrderBase p);

		void _AddOrderSkipRegister(OrderBase p);
	}
}
