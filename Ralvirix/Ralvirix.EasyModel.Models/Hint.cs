/*
 * Observable model carrying one text string, set through SetProperty.
 */
using at2.DotNet;
using Ralvirix.Environment;
using Ralvirix.Environment.Models;
using Ralvirix.Models;

namespace Ralvirix.EasyModel.Models
{
    public class Hint : ModelBase
    {
        private string _Text;

        public string Text { get { return _Text; } set { SetProperty(ref _Text, value); } }
    }

}
