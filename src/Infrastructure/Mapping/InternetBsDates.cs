/*
 * Turns an answer's expiry text in yyyy/MM/dd form into midnight UTC of that day. Null or "n/a"
 * mean no expiry, and any other form makes the answer unexpected.
 */
using Renrelia.Hostpanel.Plugins.InternetBs.Domain;
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Infrastructure.Mapping;

/// <summary>The date an answer writes <c>YYYY/MM/DD</c>, or no expiry at all.</summary>
internal static class InternetBsDates
{
    private const string Format = "yyyy/MM/dd";
    private const string NotAvailable = "n/a";

    public static DateTimeOffset? Read(InternetBsAnswer answer, string? text)
    {
        if (text is null || text == NotAvailable)
        {
            return null;
        }

        if (!DateTime.TryParseExact(
                text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime value))
        {
            throw answer.Unexpected("a date is not written yyyy/MM/dd");
        }

        // The parsed date has no kind, so it is marked UTC to give a zero offset.
        return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc));
    }
}
