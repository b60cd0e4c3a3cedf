namespace Renrelia.Hostpanel.Plugins.InternetBs.Domain;
/// Thrown when an answer from Internet.bs cannot be acted on.
internal sealed class InternetBsUnexpectedReplyException(string command, string reason) : Exception($"Internet.bs' answer to {command} cannot be acted on: {reason}.");
