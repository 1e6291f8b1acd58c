using System;
using System.IO;
using System.Threading.Tasks;
using at2.DotNet;
using Prism.Events;
using Ralvirix.Environment.Events;
using Ralvirix.Models;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// Signs the customer in through the web service. The customer's orders and snapshot live in a folder of
	/// its own: restored at sign-in, saved at sign-out and at shutdown.
	/// </summary>
	public class UserService : IUserService
	{
		public const string SNAPSHOT_FILE_NAME = "snapshot.json";

		protected IRalvirixWebService _WebService;
		protected ISerializationService _SerializationService;
		protected IEventAggregator _EventAggregator;

		public UserService(IRalvirixWebService webService, ISerializationService serializationService, IEventAggregator eventAggregator)
		{
			_WebService = webService;
			_SerializationService = serializationService;
			_EventAggregator = eventAggregator;

			eventAggregator.GetEvent<Shutdown>().Subscribe(CreateSnapshot);
		}

		public Authentication AuthenticationInfo { get; } = new Authentication();

		public Customer CustomerInfo { get; protected set; }

		public string WorkingPath { get; protected set; }

		public static string SnapshotPath(IUserService p) => Path.Combine(p.WorkingPath, SNAPSHOT_FILE_NAME);

		public async Task LoginAsync()
		{
			try
			{
				var tCustomer = await _WebService.RequestCustomerAsync(AuthenticationInfo);
				if (tCustomer == null) return;

				CustomerInfo = tCustomer;
				WorkingPath = Path.GetDirectoryName(FileExtensions.UsableFilePath(
					Path.Combine("orders", tCustomer.Number.ReplaceForFilesystem().BuildString()), SNAPSHOT_FILE_NAME));
				AuthenticationInfo.IsAuthenticated = true;

				_SerializationService.RestoreFromSnapshot(SnapshotPath(this));
			}
			catch (Exception ex)
			{
				ex.DealMessageError();
			}
		}

		/// <summary>
		/// Saves, then clears the signed-in customer's data from the program.
		/// </summary>
		public void Logout()
		{
			if (!AuthenticationInfo.IsAuthenticated) return;

			CreateSnapshot();
			_EventAggregator.GetEvent<ObliterateConfidentialData>().Publish();
			CustomerInfo = null;
			WorkingPath = null;
			AuthenticationInfo.IsAuthenticated = false;
		}

		protected void CreateSnapshot()
		{
			if (AuthenticationInfo.IsAuthenticated)
				_SerializationService.CreateSnapshot(SnapshotPath(this));
		}
	}
}
