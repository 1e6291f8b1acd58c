/*
 * Named option whose constructor registers the new instance in the PersistentPageTable singleton
 * under the given address; it also carries an info flag and a job.
 */
using at2.DotNet;
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	[System.Runtime.Serialization.DataContract]
	public class Sonderartikulation : NamedBase
	{
		public Sonderartikulation(string adress, bool canHaveInfo)
		{
			CanHaveInfo = canHaveInfo;

			SingletonBase<PersistentPageTable>.Instance.Establish<Sonderartikulation>(adress, this);
		}

		public bool CanHaveInfo { get; }

		public Job TheJob { get; set; }
	}
}
