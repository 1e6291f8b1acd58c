/*
 * Holds a change-notifying name that starts as an empty string and also serves as the object's
 * text form.
 */
using at2.DotNet;

namespace Ralvirix.Environment.Models
{
    public class NamedBase
        : ModelBase
        , INamed

    {
        private string _Name = "";
        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
