using Prism.Events;
using Ralvirix.EasyModel.Models;

namespace Ralvirix.EasyModel.Services
{
	/// <summary>
	/// Subscribers add what they keep to the bundle, which is then written.
	/// </summary>
	public class CreateSnapshotEvent : PubSubEvent<SnapshotBundle> { }

	/// <summary>
	/// Carries the bundle read back, or null when there is no snapshot yet.
	/// </summary>
	public class RestoreFromSnapshotEvent : PubSubEvent<SnapshotBundle> { }
}
