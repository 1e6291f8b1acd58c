/*
 * Owns the in-memory order list, exposes a read-only view of it and forwards its changes through
 * OrdersChanged. It also registers each order in the persistent page table under "orders." plus
 * its FixedUniqueId. New orders get a day id and a serial number, and the serial counter is the
 * only state saved to and restored from snapshots. Clearing confidential data empties the list
 * without raising OrdersChanged.
 */
using Ralvirix.EasyModel.Models;
using Ralvirix.EasyModel.Localization;
using Ralvirix.Models;
using Ralvirix.Environment.Services;
using at2.DotNet;
using Prism.Ioc;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Ralvirix.Environment.Events;
using System.Runtime.Serialization;
using Prism.Events;

namespace Ralvirix.EasyModel.Services
{
	public class OrderService : IOrderService
	{
		protected IUserService _UserService;

		protected const string SNAPSHOT_KEY = "OrderService";
		protected const string SNAPSHOT_KEY_SERIAL_DATA = "SerialGenerationData";

		[DataContract()]
		public class SerialGenerationData
		{
			[DataMember(Name = "last-generated-date")]
			public DateTime LastGeneratedDate = DateTime.MinValue;

			[DataMember(Name = "serial-counter")]
			public int SerialCounter = -1;
		}

		protected bool _ObliteratingData = false;
		protected ObservableCollection<OrderBase> _Orders = new ObservableCollection<OrderBase>();
		protected static readonly DateTime _IdStartDate = new DateTime(2020, 10, 1);
		/// <summary>
		/// Seeded randomly in 0..99 and advanced by every generated day id.
		/// </summary>
		private int _CollisionAvoidance = SingletonBase<System.Random>.Instance.Next(0, 100);
		protected SerialGenerationData _SerialGenerationData = new SerialGenerationData();

		public OrderService(IEventAggregator eventAggregator, IUserService userService)
		{
			_UserService = userService;

			Orders = new ReadOnlyObservableCollection<OrderBase>(_Orders);
			_Orders.CollectionChanged += (s, a) =>
			{
				a.ForEachOldNew<OrderBase>(
					(pOld) => { SingletonBase<PersistentPageTable>.Instance.Disband("orders." + pOld.FixedUniqueId, pOld); },
					(pNew) => { SingletonBase<PersistentPageTable>.Instance.Establish("orders." + pNew.FixedUniqueId, pNew); });

				// Suppressed while obliterating, so subscribers that react to removals, such as
				// deleting order folders, are not triggered by the clear.
				if (!_ObliteratingData)
					OrdersChanged?.Invoke(a);
			};

			eventAggregator.GetEvent<ObliterateConfidentialData>().Subscribe(OnObliterateConfidentialData);
			eventAggregator.GetEvent<CreateSnapshotEvent>().Subscribe(OnCreateSnapshot);
			eventAggregator.GetEvent<RestoreFromSnapshotEvent>().Subscribe(OnRestoreFromSnapshot);
		}

		private void OnCreateSnapshot(SnapshotBundle obj)
		{
			obj.Add(SNAPSHOT_KEY_SERIAL_DATA, _SerialGenerationData);
		}

		private void OnRestoreFromSnapshot(SnapshotBundle obj)
		{
			// Don't need to restore orders, as OrderPersistentSynchronizer does that
			if(obj == null)
			{
				_SerialGenerationData = new SerialGenerationData();
				return;
			}
			_SerialGenerationData = obj.Get<SerialGenerationData>(SNAPSHOT_KEY_SERIAL_DATA);
		}

		protected virtual void OnObliterateConfidentialData()
		{
			_ObliteratingData = true;
			_Orders.ClearNotifyingSingle();
			_ObliteratingData = false;
		}

		public ReadOnlyObservableCollection<OrderBase> Orders { get; }
		public event Action<NotifyCollectionChangedEventArgs> OrdersChanged;
		public void RegisterOrder(OrderBase p)
		{
			p.DayUniqueId = GenerateDayUniqueId();
			p.CreationTime = DateTime.Now;
			p.IsDirty = true;
			if (p is OrderConfigurable oc)
			{
				// Configurable orders start with the first duplicate option in the catalogue.
				oc.ModelDuplicateInfo = Catalogue.ModelDuplicatesPossibilities[0];
			}

			_AddOrderSkipRegister(p);
		}

		public void RemoveOrder(OrderBase p)
		{
			_Orders.Remove(p);
		}
		public void _AddOrderSkipRegister(OrderBase p)
		{
			// Fields are filled only when missing, so restored orders keep their stored serial
			// number and creator; anything filled in marks the order dirty so it gets written.
			if (p.SerialNumber == null)
			{
				p.SerialNumber = GenerateSerialNumber();
				p.IsDirty = true;
			}

			if (p.Creator == null)
			{
				p.Creator = _UserService.CustomerInfo;
				p.IsDirty = true;
			}

			_Orders.Add(p);
		}

		protected string GenerateDayUniqueId()
		{
			var now = DateTime.Now;
			// Holds ticks first, then whole seconds since the fixed start date, keeping the last
			// five digits. For example, 1234567 seconds gives 34567, and with the counter moving
			// from 41 to 42 the id is "3456742".
			var epochSeconds = (now - _IdStartDate).Ticks;
			epochSeconds /= TimeSpan.TicksPerSecond;
			epochSeconds %= 100000; // five digits only

			_CollisionAvoidance = (_CollisionAvoidance + 1) % 100; // two digits only == roll over at 100
			return string.Format("{0:d5}{1:d2}", epochSeconds, _CollisionAvoidance);
		}

		protected string GenerateSerialNumber()
		{
			// The counter starts at -1, so the first serial is "000". After "999" it wraps back to
			// "000", and the counter carries over between runs only through snapshots.
			_SerialGenerationData.SerialCounter = (_SerialGenerationData.SerialCounter + 1) % 1000; /* three digits only */
			return String.Format("{0:d3}", _SerialGenerationData.SerialCounter);
		}
	}
}
