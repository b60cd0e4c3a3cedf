/*
 * Carries the data needed to transfer a domain: its name, auth code, privacy flag and role
 * contacts.
 */
using System.Text;

namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;
internal sealed record InternetBsTransfer(InternetBsDomainName Name, string AuthCode, bool Private, InternetBsRoleContacts Contacts)
{
    /// The auth code is masked in the printed form.
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Name = ").Append(Name.Name);
        // Replacing the record's generated member printing keeps the auth code out of ToString
        // output.
        builder.Append(", AuthCode = ").Append("***");
        builder.Append(", Private = ").Append(Private);
        builder.Append(", Contacts = ").Append(Contacts);
        // Returning true tells the record's ToString that members were written.
        return true;
    }
}
