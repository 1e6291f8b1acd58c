using System.Threading.Tasks;
using Ralvirix.Models;

namespace Ralvirix.Services
{
  /// <summary>
  /// The Ralvirix web service: it takes the customer's authentication and answers with the customer.
  /// </summary>
  public interface IRalvirixWebService
  {
    /// <summary>
    /// The customer the authentication belongs to, or null when it is refused.
    /// </summary>
    Task<Customer> RequestCustomerAsync(Authentication pAuthentication);
  }
}
