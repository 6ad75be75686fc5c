/*
 * Contract for a payment method that reports whether it is complete and valid, and which
 * PaymentMethodType it is.
 */
namespace Mobile.Core.Models
{
    public interface IPaymentMethod
    {

        bool IsComplete { get; }

        bool IsValid { get; }

        PaymentMethodType PaymentMethodType { get; }

    }

}
