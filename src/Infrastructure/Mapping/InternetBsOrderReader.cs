namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

using System.Text.Json;
using Domain;
using Domain.Enums;
using global::Hostpanel.Sdk.Plugins.Enums;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     Reads the availability and the order receipt of one register, one renewal or
///     one transfer answer.
/// </summary>
internal static class InternetBsOrderReader
{
    /// <summary>
    ///     Reduces the answer of <c>domain/check</c>. A name is free only when it is
    ///     available and not premium; a premium name and an unavailable one are taken,
    ///     each with its reason. A name published as premium is told from the price.
    /// </summary>
    /// <exception cref="InternetBsUnexpectedReplyException">
    ///     The availability status of the answer is not one the endpoint announces.
    /// </exception>
    public static RegistrarAvailability Availability(InternetBsAnswer answer)
    {
        // The price member is optional. A missing one, or any ispremium text other than YES,
        // leaves the name not premium.
        var premium = InternetBsAnswer.Member(answer.Root, "price", JsonValueKind.Object) is { } price
            && InternetBsAnswer.Text(price, "ispremium") == "YES";

        // The guarded arm has to stay above the plain AVAILABLE arm. If they were swapped, every
        // available name would be reported as premium.
        return answer.Status switch
        {
            "AVAILABLE" when !premium => new RegistrarAvailability(true),
            "AVAILABLE" => new RegistrarAvailability(false) { Reason = RegistrarAvailabilityReason.Premium },
            "UNAVAILABLE" => new RegistrarAvailability(false) { Reason = RegistrarAvailabilityReason.Taken },
            _ => throw answer.Unexpected("the availability status is not one the check answers")
        };
    }

    /// <summary>
    ///     Reduces the first product of a register, a renewal or a transfer to the
    ///     expiry date and the waiting state.
    /// </summary>
    /// <param name="answer">A successful or pending answer.</param>
    /// <param name="expiryMember">The name of the member that holds the expiry date.</param>
    /// <exception cref="InternetBsUnexpectedReplyException">
    ///     The order status is neither success nor pending.
    /// </exception>
    public static InternetBsReceipt Receipt(InternetBsAnswer answer, string expiryMember)
    {
        if (answer.Status is not ("SUCCESS" or "PENDING"))
        {
            throw answer.Unexpected("the order status is neither success nor pending");
        }

        var product = InternetBsAnswer.Member(answer.Root, "product", JsonValueKind.Array);
        // An absent or empty product list leaves a default element. Only the first product is ever
        // read.
        var result = product is { } products && products.GetArrayLength() > 0
            ? products[0]
            : default;
        var productStatus = InternetBsAnswer.Text(result, "status");
        // Either level can say pending. A SUCCESS answer whose first product is PENDING still
        // yields a waiting receipt.
        var pending = answer.Status == "PENDING" || productStatus == "PENDING";

        return new InternetBsReceipt(
            InternetBsDates.Read(answer, InternetBsAnswer.Text(result, expiryMember)),
            pending);
    }
}
