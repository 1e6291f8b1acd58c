namespace Ralvirix.EasyModel.Localization {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the localized strings of Strings.resx (neutral culture English), written in the
    /// style of a generated one.
    /// </summary>
    public class Strings {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Strings() {
        }

        public static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("Ralvirix.EasyModel.Localization.Strings", typeof(Strings).Assembly);

        /// <summary>Overrides the current thread's UI culture for the lookups of this class.</summary>
        public static CultureInfo Culture {
            get => resourceCulture;
            set => resourceCulture = value;
        }

        public static string App_Popup_AbortClose_IsSending_Description => ResourceManager.GetString("App_Popup_AbortClose_IsSending_Description", resourceCulture);
        public static string App_Popup_AbortClose_IsSending_Headline => ResourceManager.GetString("App_Popup_AbortClose_IsSending_Headline", resourceCulture);
        public static string Catalogue_ScanType_Mandible => ResourceManager.GetString("Catalogue_ScanType_Mandible", resourceCulture);
        public static string Catalogue_ScanType_Maxilla => ResourceManager.GetString("Catalogue_ScanType_Maxilla", resourceCulture);
        public static string Catalogue_ToothSpotModifier_Implant => ResourceManager.GetString("Catalogue_ToothSpotModifier_Implant", resourceCulture);
        public static string Catalogue_ToothSpotModifier_Neighbouring => ResourceManager.GetString("Catalogue_ToothSpotModifier_Neighbouring", resourceCulture);
        public static string Catalogue_ToothSpotModifier_RemovableHint => ResourceManager.GetString("Catalogue_ToothSpotModifier_RemovableHint", resourceCulture);
        public static string Catalogue_ToothSpotModifier_Stump => ResourceManager.GetString("Catalogue_ToothSpotModifier_Stump", resourceCulture);
        public static string OrderConfigurator_ImplantDialogue_AnyOtherManufacturerMore => ResourceManager.GetString("OrderConfigurator_ImplantDialogue_AnyOtherManufacturerMore", resourceCulture);
        public static string OrderConfigurator_ImplantDialogue_Header => ResourceManager.GetString("OrderConfigurator_ImplantDialogue_Header", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrderAbort_Description => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrderAbort_Description", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrderAbort_Headline => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrderAbort_Headline", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrder_Abort => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrder_Abort", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrder_Description => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrder_Description", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrder_Do => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrder_Do", resourceCulture);
        public static string OrderConfigurator_Popup_DeleteOrder_Headline => ResourceManager.GetString("OrderConfigurator_Popup_DeleteOrder_Headline", resourceCulture);
        public static string OrderDocument_EmptyEntryDefault_Text => ResourceManager.GetString("OrderDocument_EmptyEntryDefault_Text", resourceCulture);
        public static string OrderSent_FailDescription => ResourceManager.GetString("OrderSent_FailDescription", resourceCulture);
        public static string OrderSent_FailHeader => ResourceManager.GetString("OrderSent_FailHeader", resourceCulture);
        public static string OrderSent_FailStartDescription => ResourceManager.GetString("OrderSent_FailStartDescription", resourceCulture);
        public static string OrderSent_FailTitle => ResourceManager.GetString("OrderSent_FailTitle", resourceCulture);
        public static string OrderSent_SendingDescription => ResourceManager.GetString("OrderSent_SendingDescription", resourceCulture);
        public static string OrderSent_SendingHeader => ResourceManager.GetString("OrderSent_SendingHeader", resourceCulture);
        public static string OrderSent_SendingTitle => ResourceManager.GetString("OrderSent_SendingTitle", resourceCulture);
        public static string OrderSent_SuccessDescription => ResourceManager.GetString("OrderSent_SuccessDescription", resourceCulture);
        public static string OrderSent_SuccessHeader => ResourceManager.GetString("OrderSent_SuccessHeader", resourceCulture);
        public static string OrderSent_SuccessTitle => ResourceManager.GetString("OrderSent_SuccessTitle", resourceCulture);
        public static string Shared_OrderConfigurableDisplayNameDefault => ResourceManager.GetString("Shared_OrderConfigurableDisplayNameDefault", resourceCulture);
        public static string Shared_OrderMinimumDisplayName => ResourceManager.GetString("Shared_OrderMinimumDisplayName", resourceCulture);
    }
}
