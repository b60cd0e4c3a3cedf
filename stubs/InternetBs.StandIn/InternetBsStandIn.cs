// Stands in for the Internet.bs API, which cannot be reached here: an HttpMessageHandler that answers
// the plug-in's form posts in memory, with no network, for one account and the domains it holds.
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace InternetBs.StandIn;

public sealed class InternetBsStandIn : HttpMessageHandler
{
    private const string DateFormat = "yyyy/MM/dd";

    private static readonly string[] Roles = ["Registrant", "Admin", "Technical", "Billing"];

    private static readonly string[] ContactFields =
        ["FirstName", "LastName", "Organization", "Email", "PhoneNumber", "Street", "Street2", "City", "State", "PostalCode", "CountryCode"];

    private static readonly string[] RequiredContactFields =
        ["FirstName", "LastName", "Email", "PhoneNumber", "Street", "City", "PostalCode", "CountryCode"];

    private readonly string _apiKey;
    private readonly string _password;
    private readonly Dictionary<string, Func<NameValueCollection, JsonObject>> _commands;
    private readonly Dictionary<string, StandInDomain> _domains = new(StringComparer.Ordinal);

    public InternetBsStandIn(string apiKey, string password)
    {
        _apiKey = apiKey;
        _password = password;
        _commands = new(StringComparer.Ordinal)
        {
            ["Domain/Check"] = Check,
            ["Domain/Info"] = Info,
            ["Domain/Create"] = Create,
            ["Domain/Transfer/Initiate"] = Transfer,
            ["Domain/Transfer/Cancel"] = CancelTransfer,
            ["Domain/Renew"] = Renew,
            ["Domain/Update"] = Update,
            ["Domain/RegistrarLock/Enable"] = form => Switch(form, domain => domain.Locked = true),
            ["Domain/RegistrarLock/Disable"] = form => Switch(form, domain => domain.Locked = false),
            ["Domain/PrivateWhois/Enable"] = form => Switch(form, domain => domain.Private = true),
            ["Domain/PrivateWhois/Disable"] = form => Switch(form, domain => domain.Private = false),
            ["Domain/DnsRecord/List"] = ListRecords,
            ["Domain/DnsRecord/Add"] = AddRecord,
            ["Domain/DnsRecord/Update"] = UpdateRecord,
            ["Domain/DnsRecord/Remove"] = RemoveRecord,
            ["Domain/EmailForward/List"] = ListForwards,
            ["Domain/EmailForward/Add"] = AddForward,
            ["Domain/EmailForward/Update"] = UpdateForward,
            ["Domain/EmailForward/Remove"] = RemoveForward,
            ["Account/PriceList/Get"] = _ => PriceList(),
            ["Account/Balance/Get"] = _ => Success(new JsonObject { ["currency"] = Currency, ["balance"] = Money(Balance) }),
        };
    }

    /// <summary>The account's domains by name.</summary>
    public IReadOnlyDictionary<string, StandInDomain> Domains => _domains;

    public string Currency { get; } = "USD";

    public decimal Balance { get; } = 250m;

    /// <summary>Prices by TLD, operation (registration, renewal, transfer) and years.</summary>
    public Dictionary<string, Dictionary<string, Dictionary<int, decimal>>> Prices { get; } = new()
    {
        ["com"] = new()
        {
            ["registration"] = new() { [1] = 10.99m, [2] = 21.98m },
            ["renewal"] = new() { [1] = 12.99m },
            ["transfer"] = new() { [1] = 9.99m },
        },
        ["net"] = new()
        {
            ["registration"] = new() { [1] = 12.49m },
            ["renewal"] = new() { [1] = 13.49m },
        },
    };

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Parameters are read only from the request body, whereas the Internet.bs API also takes
        // them from the query string of a GET request.
        var form = HttpUtility.ParseQueryString(request.Content is null ? string.Empty : await request.Content.ReadAsStringAsync(cancellationToken));
        if (!_commands.TryGetValue(request.RequestUri!.AbsolutePath.Trim('/'), out var command))
        {
            return new HttpResponseMessage(HttpStatusCode.NotFound) { RequestMessage = request };
        }

        JsonObject answer;
        lock (_domains)
        {
            try
            {
                answer = form["ApiKey"] == _apiKey && form["Password"] == _password
                    ? command(form)
                    : throw new Refusal(107002, "The API key or password is not valid.");
            }
            catch (Refusal refusal)
            {
                answer = new JsonObject { ["status"] = "FAILURE", ["message"] = refusal.Message, ["code"] = refusal.Code };
                if (refusal.Field is { } field)
                {
                    answer["details"] = new JsonArray(new JsonObject { ["field"] = field });
                }
            }
        }

        return new HttpResponseMessage(HttpStatusCode.OK)
        {
            RequestMessage = request,
            Content = new StringContent(answer.ToJsonString(), Encoding.UTF8, "application/json"),
        };
    }

    private JsonObject Check(NameValueCollection form) => new()
    {
        ["status"] = _domains.ContainsKey(Name(form)) ? "UNAVAILABLE" : "AVAILABLE",
        ["domain"] = Name(form),
    };

    private JsonObject Info(NameValueCollection form)
    {
        var name = Name(form);
        var domain = Held(name);
        var contacts = new JsonObject();
        foreach (var (role, fields) in domain.Contacts)
        {
            contacts[role.ToLowerInvariant()] = new JsonObject(
                fields.Select(field => KeyValuePair.Create(field.Key.ToLowerInvariant(), (JsonNode?)field.Value)));
        }

        return Success(new JsonObject
        {
            ["domain"] = name,
            ["domainstatus"] = domain.Status,
            ["expirationdate"] = domain.ExpiresAt is { } expires ? Date(expires) : "n/a",
            ["registrarlock"] = domain.Locked ? "ENABLED" : "DISABLED",
            ["autorenew"] = domain.AutoRenew ? "YES" : "NO",
            ["privatewhois"] = domain.Private ? "FULL" : "DISABLED",
            ["nameserver"] = new JsonArray(domain.Nameservers.Select(server => (JsonNode?)server).ToArray()),
            ["contacts"] = contacts,
            ["transferauthinfo"] = domain.AuthCode ?? string.Empty,
        });
    }

    private JsonObject Create(NameValueCollection form)
    {
        var name = Name(form);
        var years = Years(form);
        var domain = NewDomain(form);
        if (_domains.ContainsKey(name))
        {
            throw new Refusal(100022, "The domain is already registered.");
        }

        // No order here ever changes Balance, unlike Internet.bs, where a registration is charged
        // to the account.
        domain.ExpiresAt = DateTime.UtcNow.Date.AddYears(years);
        domain.AuthCode = Convert.ToHexString(Guid.NewGuid().ToByteArray())[..12];
        domain.Nameservers = Nameservers(form["Ns_list"]);
        _domains[name] = domain;

        return Success(new JsonObject
        {
            ["product"] = new JsonArray(new JsonObject { ["status"] = "SUCCESS", ["domain"] = name, ["expiration"] = Date(domain.ExpiresAt.Value) }),
        });
    }

    private JsonObject Transfer(NameValueCollection form)
    {
        var name = Name(form);
        Required(form, "transferAuthInfo");
        var domain = NewDomain(form);
        if (_domains.ContainsKey(name))
        {
            throw new Refusal(100022, "The domain is already held by this account.");
        }

        // The transfer never completes here: the domain keeps this status and no expiry until it
        // is cancelled, so a renewal is refused. At Internet.bs, a transfer ends by completing or
        // failing.
        domain.Status = "PENDING TRANSFER";
        _domains[name] = domain;

        return Success(new JsonObject
        {
            ["product"] = new JsonArray(new JsonObject { ["status"] = "PENDING", ["domain"] = name }),
        });
    }

    private JsonObject CancelTransfer(NameValueCollection form)
    {
        var name = Name(form);
        if (Held(name).Status != "PENDING TRANSFER")
        {
            throw new Refusal(106003, "The domain has no pending transfer.");
        }

        _domains.Remove(name);
        return Success();
    }

    private JsonObject Renew(NameValueCollection form)
    {
        var domain = Held(Name(form));
        var years = Years(form);
        if (domain.ExpiresAt is not { } expires)
        {
            throw new Refusal(100002, "The domain cannot be renewed before its transfer completes.", "Domain");
        }

        domain.ExpiresAt = expires.AddYears(years);

        return Success(new JsonObject
        {
            ["product"] = new JsonArray(new JsonObject { ["status"] = "SUCCESS", ["newexpiration"] = Date(domain.ExpiresAt.Value) }),
        });
    }

    private JsonObject Update(NameValueCollection form)
    {
        var domain = Held(Name(form));
        var autoRenew = form["AutoRenew"] switch
        {
            null => domain.AutoRenew,
            "YES" => true,
            "NO" => false,
            _ => throw new Refusal(100002, "AutoRenew is YES or NO.", "AutoRenew"),
        };
        var contacts = Roles
            .Where(role => ContactFields.Any(field => form[$"{role}_{field}"] is not null))
            .ToDictionary(role => role, role => Contact(form, role));

        domain.AutoRenew = autoRenew;
        if (form["Ns_list"] is { } list)
        {
            domain.Nameservers = Nameservers(list);
        }

        foreach (var (role, fields) in contacts)
        {
            domain.Contacts[role] = fields;
        }

        return Success();
    }

    private JsonObject Switch(NameValueCollection form, Action<StandInDomain> change)
    {
        change(Held(Name(form)));
        return Success();
    }

    private JsonObject ListRecords(NameValueCollection form)
    {
        var records = Held(Name(form)).Records.Select(record =>
        {
            var entry = new JsonObject { ["name"] = record.Name, ["type"] = record.Type, ["value"] = record.Value, ["ttl"] = record.Ttl };
            if (record.Priority is { } priority)
            {
                entry["priority"] = priority;
            }

            return (JsonNode?)entry;
        });

        return Success(new JsonObject { ["records"] = new JsonArray(records.ToArray()) });
    }

    private JsonObject AddRecord(NameValueCollection form)
    {
        var (domain, name) = Zone(form);
        domain.Records.Add(new StandInRecord(
            name,
            Required(form, "Type"),
            Required(form, "Value"),
            Number(form, "Ttl") ?? 3600,
            Number(form, "Priority")));
        return Success();
    }

    private JsonObject UpdateRecord(NameValueCollection form)
    {
        var (domain, name) = Zone(form);
        var index = Find(domain, name, Required(form, "Type"), Required(form, "CurrentValue"));
        var current = domain.Records[index];
        domain.Records[index] = current with
        {
            Value = form["NewValue"] ?? current.Value,
            Ttl = Number(form, "NewTtl") ?? current.Ttl,
            Priority = Number(form, "NewPriority") ?? current.Priority,
        };
        return Success();
    }

    private JsonObject RemoveRecord(NameValueCollection form)
    {
        var (domain, name) = Zone(form);
        domain.Records.RemoveAt(Find(domain, name, Required(form, "Type"), Required(form, "Value")));
        return Success();
    }

    private JsonObject ListForwards(NameValueCollection form)
    {
        var rules = new JsonObject();
        foreach (var (source, destination) in Held(Name(form)).Forwards)
        {
            rules[$"rule_{rules.Count + 1}"] = new JsonObject { ["source"] = source, ["destination"] = destination };
        }

        return Success(new JsonObject { ["rule"] = rules });
    }

    private JsonObject AddForward(NameValueCollection form)
    {
        var (domain, source) = Forward(form);
        if (domain.Forwards.ContainsKey(source))
        {
            throw new Refusal(104003, "The source already forwards.");
        }

        domain.Forwards[source] = Required(form, "Destination");
        return Success();
    }

    private JsonObject UpdateForward(NameValueCollection form)
    {
        var (domain, source) = Forwarded(form);
        domain.Forwards[source] = Required(form, "Destination");
        return Success();
    }

    private JsonObject RemoveForward(NameValueCollection form)
    {
        var (domain, source) = Forwarded(form);
        domain.Forwards.Remove(source);
        return Success();
    }

    private JsonObject PriceList()
    {
        var rows = from tld in Prices
                   from operation in tld.Value
                   select (JsonNode?)new JsonObject
                   {
                       ["type"] = "." + tld.Key,
                       ["operation"] = operation.Key,
                       ["period"] = new JsonObject(operation.Value.Select(price =>
                           KeyValuePair.Create(price.Key.ToString(CultureInfo.InvariantCulture), (JsonNode?)Money(price.Value)))),
                   };

        return Success(new JsonObject { ["currency"] = Currency, ["product"] = new JsonArray(rows.ToArray()) });
    }

    /// <summary>A domain being ordered, with its privacy and every role's contact from the form.</summary>
    private static StandInDomain NewDomain(NameValueCollection form)
    {
        var domain = new StandInDomain { Private = form["privateWhois"] is "FULL" };
        foreach (var role in Roles)
        {
            domain.Contacts[role] = Contact(form, role);
        }

        return domain;
    }

    /// <summary>One role's contact; a required field that is missing is refused with its name.</summary>
    private static Dictionary<string, string> Contact(NameValueCollection form, string role)
    {
        foreach (var field in RequiredContactFields)
        {
            Required(form, $"{role}_{field}");
        }

        return ContactFields
            .Where(field => form[$"{role}_{field}"] is not null)
            .ToDictionary(field => field, field => form[$"{role}_{field}"]!);
    }

    private static string Required(NameValueCollection form, string field) =>
        string.IsNullOrWhiteSpace(form[field])
            ? throw new Refusal(100002, $"{field} is missing.", field)
            : form[field]!;

    private static int? Number(NameValueCollection form, string field) =>
        form[field] is null ? null
            : int.TryParse(form[field], NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number
            : throw new Refusal(100002, $"{field} is not a number.", field);

    private static string Name(NameValueCollection form) => Required(form, "Domain").ToLowerInvariant();

    private static int Years(NameValueCollection form)
    {
        var period = form["Period"] ?? string.Empty;
        return period.EndsWith('Y')
            && int.TryParse(period[..^1], NumberStyles.None, CultureInfo.InvariantCulture, out var years)
            && years is >= 1 and <= 10
                ? years
                : throw new Refusal(100002, "Period is from 1Y to 10Y.", "Period");
    }

    private static List<string> Nameservers(string? list) =>
        (list ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    private StandInDomain Held(string name) =>
        _domains.TryGetValue(name, out var domain)
            ? domain
            : throw new Refusal(100005, "The domain is not held by this account.");

    /// <summary>The held domain a record's full name lies in, and that name.</summary>
    private (StandInDomain Domain, string Name) Zone(NameValueCollection form)
    {
        var name = Required(form, "FullRecordName").ToLowerInvariant();
        var zone = _domains.Keys.FirstOrDefault(domain => name == domain || name.EndsWith("." + domain, StringComparison.Ordinal));
        return (Held(zone ?? name), name);
    }

    private static int Find(StandInDomain domain, string name, string type, string value)
    {
        var index = domain.Records.FindIndex(record => record.Name == name && record.Type == type && record.Value == value);
        return index >= 0 ? index : throw new Refusal(104002, "The record does not exist.");
    }

    /// <summary>The held domain of a forward's source, the part after the @, and the source.</summary>
    private (StandInDomain Domain, string Source) Forward(NameValueCollection form)
    {
        var source = Required(form, "Source").ToLowerInvariant();
        return (Held(source[(source.LastIndexOf('@') + 1)..]), source);
    }

    private (StandInDomain Domain, string Source) Forwarded(NameValueCollection form)
    {
        var (domain, source) = Forward(form);
        return domain.Forwards.ContainsKey(source) ? (domain, source) : throw new Refusal(104002, "The forward does not exist.");
    }

    private static JsonObject Success(JsonObject? members = null)
    {
        members ??= [];
        members["status"] = "SUCCESS";
        return members;
    }

    private static string Date(DateTime date) => date.ToString(DateFormat, CultureInfo.InvariantCulture);

    private static string Money(decimal amount) => amount.ToString("0.00", CultureInfo.InvariantCulture);

    private sealed class Refusal(int code, string message, string? field = null) : Exception(message)
    {
        public int Code { get; } = code;

        public string? Field { get; } = field;
    }
}
