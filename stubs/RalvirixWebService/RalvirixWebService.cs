// Stand-in for the Ralvirix web service's sign-in: it accepts what the login form's validation accepts.
using System.Threading.Tasks;
using Ralvirix.Models;

namespace Ralvirix.Services
{
  public class RalvirixWebService : IRalvirixWebService
  {
    /// <summary>
    /// A customer number with an invoice number signs in as that customer, named by its number; else null.
    /// </summary>
    public Task<Customer> RequestCustomerAsync(Authentication pAuthentication)
    {
      if (string.IsNullOrEmpty(pAuthentication.CustomerNumber) || string.IsNullOrEmpty(pAuthentication.InvoiceNumber))
        return Task.FromResult<Customer>(null);
      return Task.FromResult(new Customer { Number = pAuthentication.CustomerNumber, Name = pAuthentication.CustomerNumber });
    }
  }
}
