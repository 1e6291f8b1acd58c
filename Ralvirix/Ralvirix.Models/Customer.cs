/*
 * Data contract model holding a customer's name and number, both serialized under lowercase member
 * names, with ToString returning the name for display.
 */
using at2.DotNet;
using System.Runtime.Serialization;

namespace Ralvirix.Models
{
    /// <summary>
    /// This model is deserialized from customer request message content.
    /// </summary>
    [DataContract]
    public class Customer : ModelBase, INamed
    {
        private string _Name = "";
        [DataMember(Name ="name")]
        public string Name { get { return _Name; } set { SetProperty(ref _Name, value); } }

        public override string ToString()
        {
            // The display text is the name alone; the number is left out.
            return Name;
        }

        private string _Number = "";
        [DataMember(Name = "number")]
        public string Number { get { return _Number; } set { SetProperty(ref _Number, value); } }
    }
}
