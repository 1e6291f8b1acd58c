/*
 * Person that requires a FullName; setting FullName stores a filesystem-adjusted surname built
 * from its first 64 characters.
 */
using System.Runtime.Serialization;
using Ralvirix.EasyModel.Localization;


namespace Ralvirix.EasyModel.Models
{
	[DataContract]
	public class Patient : Person
    {
		public Patient()
			: base(eValidationMode.FULL_NAME, eNameSafeMode.PATH)
		{ }
    }
}
