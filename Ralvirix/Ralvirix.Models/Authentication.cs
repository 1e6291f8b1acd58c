/*
 * Carries the customer and invoice numbers sent to the web service. Each value is cleaned as it is
 * set, and both numbers are required only when IsAuthenticated is true.
 */
using at2.DotNet;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ralvirix.Models
{
    /// <summary>
    /// This model is used by the client (e.g. by printing) to pass authentication parameters to the web service.
    /// </summary>
    [DataContract]
    public class Authentication : ModelValidatableBase
    {
        private bool _IsAuthenticated = false;
        /// <summary>
        /// It has no DataMember attribute, so it stays out of the serialized contract and is false
        /// on received objects.
        /// </summary>
        public bool IsAuthenticated { get { return _IsAuthenticated; } set { SetProperty(ref _IsAuthenticated, value); } }

        private string _CustomerNumber = "";
        [DataMember(Name = "customer-number")]
        public string CustomerNumber
        {
            get { return _CustomerNumber; }
            // Truncation happens before cleaning and trimming, so the stored value can be shorter
            // than seven characters: "  AB12345" keeps "  AB123" and becomes "AB123".
            set { this.SetProperty(ref _CustomerNumber, new string(value.Take(7).RemoveInvisible().RemoveXmlCharacters().ToArray()).Trim()); }
        }

        private string _InvoiceNumber = "";
        [DataMember(Name = "invoice-number")]
        public string InvoiceNumber
        {
            get { return _InvoiceNumber; }
            set { this.SetProperty(ref _InvoiceNumber, new string(value.Take(128).RemoveInvisible().RemoveXmlCharacters().ToArray()).Trim()); }
        }

        [OnDeserialized]
        protected void Authentication_OnDeserialized(StreamingContext p)
        {
            // Data contract deserialization skips field initializers, so members absent from the
            // message are restored to empty strings here.
            if (_CustomerNumber == null)
                _CustomerNumber = "";
            if (_InvoiceNumber == null)
                _InvoiceNumber = "";
        }

        protected override void OnValidateOnce()
        {
            SetPropertyError(nameof(CustomerNumber), BooleanValidation(IsAuthenticated == false || !string.IsNullOrEmpty(CustomerNumber)));
            SetPropertyError(nameof(InvoiceNumber), BooleanValidation(IsAuthenticated == false || !string.IsNullOrEmpty(InvoiceNumber)));
        }
    }
}
