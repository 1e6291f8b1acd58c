using System.Threading.Tasks;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Services
{
	public interface IUserService
	{
		Authentication AuthenticationInfo { get; }

		Customer CustomerInfo { get; }

		/// <summary>
		/// The signed-in customer's own folder, which holds its orders and snapshot; null while signed out.
		/// </summary>
		string WorkingPath { get; }

		Task LoginAsync();

		void Logout();
	}
}
