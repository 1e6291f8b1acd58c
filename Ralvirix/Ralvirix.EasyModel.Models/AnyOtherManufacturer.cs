/*
 * Manufacturer entry whose only state is a localized display name, set when it is constructed.
 */
using Ralvirix.EasyModel.Localization;

namespace Ralvirix.EasyModel.Models
{

    public class AnyOtherManufacturer : ImplantManufacturer
    {
        public AnyOtherManufacturer()
        {
            Name = Strings.OrderConfigurator_ImplantDialogue_AnyOtherManufacturerMore;
        }
    }
}
