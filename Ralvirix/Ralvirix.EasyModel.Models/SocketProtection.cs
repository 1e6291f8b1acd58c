/*
 * Named socket protection option with a persistent address; Default is named Standard, has address
 * default and has IsAny set.
 */
using Ralvirix.Environment.Models;

namespace Ralvirix.EasyModel.Models
{
	public class SocketProtection : NamedBase, at2.DotNet.IProposesPersistentAdress
	{
		public static readonly SocketProtection Default = new SocketProtection ("Standard", "default") { IsAny = true };

		public SocketProtection(string name, string proposedPersistentAdress)
		{
			ProposedPersistentAdress = proposedPersistentAdress;
			Name = name;
		}

		public bool IsAny { get; set; }

        public string ProposedPersistentAdress { get; }
	}
}
