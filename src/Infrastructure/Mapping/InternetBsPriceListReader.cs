namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

using System.Globalization;
using System.Text.Json;
using Domain;
using global::Hostpanel.Sdk.Plugins.Registrar;

/// <summary>
///     Reads the TLD pricing answer: one row per TLD and probed operation, priced by
///     the registration terms the table offers to the customer.
/// </summary>
internal static class InternetBsPriceListReader
{
    /// <summary>The mark that opens a TLD in the price list.</summary>
    private const char TldMark = '.';

    /// <summary>
    ///     Reads the TLD pricing answer. Every row is told by its TLD, its probed
    ///     operation and its period fields, other operations are skipped, and an
    ///     entry that is not a price marks the answer of the wrong shape. A TLD is
    ///     listed when at least one of its operations carries a price.
    /// </summary>
    /// <exception cref="InternetBsUnexpectedReplyException">
    ///     There is no currency or no product member, or a price is not a number.
    /// </exception>
    /// <seealso cref="Configuration.InternetBsCommands.PriceList" />
    public static IReadOnlyList<RegistrarTldPricing> Read(InternetBsAnswer answer)
    {
        // The single currency of the answer is applied to every TLD listed.
        var currency = InternetBsAnswer.Text(answer.Root, "currency")
            ?? throw answer.Unexpected("the price list has no currency");
        var product = InternetBsAnswer.Member(answer.Root, "product", JsonValueKind.Array)
            ?? throw answer.Unexpected("the price list has no products");
        // One map per operation, keyed by the lowercased TLD and compared ordinally.
        var register = new Dictionary<string, Dictionary<int, decimal>>(StringComparer.Ordinal);
        var renew = new Dictionary<string, Dictionary<int, decimal>>(StringComparer.Ordinal);
        var transfer = new Dictionary<string, Dictionary<int, decimal>>(StringComparer.Ordinal);

        foreach (var row in product.EnumerateArray())
        {
            var type = InternetBsAnswer.Text(row, "type");
            var operation = InternetBsAnswer.Text(row, "operation") switch
            {
                "registration" => register,
                "renewal" => renew,
                "transfer" => transfer,
                _ => null
            };

            // Other operations and types that are not TLDs are skipped before their periods are
            // parsed. A malformed price in such a row therefore never fails the answer.
            if (operation is null || TldOf(type) is not { } tld)
            {
                continue;
            }

            var periods = Periods(answer, row);

            // A row without period fields leaves the TLD out of that operation. A TLD with no
            // prices in any operation is not listed at all.
            if (periods.Count > 0)
            {
                // A later row for the same TLD and operation replaces the earlier one.
                operation[tld] = periods;
            }
        }

        // The union is ordered ordinally, so the list comes out in a stable order whatever the
        // answer's row order. Note that the prices are passed as register, transfer, renew.
        return register.Keys.Concat(renew.Keys).Concat(transfer.Keys)
            .Distinct(StringComparer.Ordinal)
            .Order(StringComparer.Ordinal)
            .Select(tld => new RegistrarTldPricing(
                tld,
                currency,
                PricesOf(register, tld),
                PricesOf(transfer, tld),
                PricesOf(renew, tld))).ToList();
    }

    /// <summary>
    ///     Stands in for the prices of a TLD without an entry in one of the operations.
    /// </summary>
    private static IReadOnlyDictionary<int, decimal> PricesOf(
        IDictionary<string, Dictionary<int, decimal>> operation,
        string tld) => operation.TryGetValue(tld, out var periods)
            ? periods
            : new Dictionary<int, decimal>();

    /// <summary>
    ///     Reads the TLD behind the mark the product type opens with, or yields
    ///     <c>null</c> when the type is not a TLD marked one or does not name one.
    /// </summary>
    private static string? TldOf(string? type)
    {
        // The type needs at least one character after the mark: ".com" passes, while "." and "com"
        // do not.
        if (type is null || type.Length < 2 || type[0] != TldMark)
        {
            return null;
        }

        // Lowercased, so ".COM" and ".com" fill the same key.
        var tld = type[1..].ToLowerInvariant();

        // The TLD is checked as the suffix of a name with one placeholder label, so ".co.uk" is
        // tested as "x.co.uk".
        return InternetBsDomainName.TryParse("x." + tld) is null ? null : tld;
    }

    /// <summary>
    ///     Gathers the period fields of one row into the prices offered on those
    ///     terms; a row without any period field yields no prices.
    /// </summary>
    private static Dictionary<int, decimal> Periods(InternetBsAnswer answer, JsonElement product)
    {
        var periods = new Dictionary<int, decimal>();

        if (InternetBsAnswer.Member(product, "period", JsonValueKind.Object) is not { } member)
        {
            return periods;
        }

        foreach (var field in member.EnumerateObject())
        {
            // NumberStyles.None rejects signs and blanks, and years must be at least 1. The price
            // must be a JSON string with at most a decimal point: "12.50" passes, while
            // "1,200.00", "-5" or a bare JSON number fails the whole answer.
            if (!int.TryParse(field.Name, NumberStyles.None, CultureInfo.InvariantCulture, out var years)
                || years < 1
                || field.Value.ValueKind != JsonValueKind.String
                || !decimal.TryParse(
                    field.Value.GetString(),
                    NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture,
                    out var amount))
            {
                throw answer.Unexpected("a price of the price list is not a number");
            }

            // A repeated period name keeps the last price read.
            periods[years] = amount;
        }

        return periods;
    }
}
