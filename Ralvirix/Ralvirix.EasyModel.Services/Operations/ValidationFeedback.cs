using Ralvirix.EasyModel.Localization;
using Ralvirix.EasyModel.Models;
using Ralvirix.Models;
using Ralvirix.Services;

namespace Ralvirix.EasyModel.Services.Operations
{
	public static class ValidationFeedback
	{
		/// <summary>
		/// Tells the user why the order cannot be sent yet: its validation errors.
		/// </summary>
		public static void ShowValidationError(IPushyInteractionsService pInteractions, OrderBase pOrder)
		{
			pInteractions.RunInteraction(new Info()
			{
				Headline = Strings.OrderSent_FailHeader,
				Description = pOrder.Error
			});
		}
	}
}
