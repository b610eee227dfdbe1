using System.Collections.Generic;
using System.Globalization;

namespace Selbevex.Services;

/// <summary>
/// The registered services. A drag that a service claims is named by a handle, which the
/// registry resolves back to that service and the source it claimed.
/// </summary>
public sealed class ServiceRegistry
{
    private readonly object gate = new object();
    private readonly List<IDragService> services = new List<IDragService>();
    private readonly Dictionary<string, (IDragService Service, object Source)> claims = new Dictionary<string, (IDragService, object)>();

    public void Register(IDragService service)
    {
        lock (gate)
        {
            services.Add(service);
        }
    }

    /// <summary>The handle of the first service that claims the text, or null when none does.</summary>
    public string ClaimDrag(string text)
    {
        lock (gate)
        {
            foreach (IDragService service in services)
            {
                object source = service.ClaimDrag(text);
                if (source != null)
                {
                    string handle = (claims.Count + 1).ToString(CultureInfo.InvariantCulture);
                    claims[handle] = (service, source);
                    return handle;
                }
            }
        }

        return null;
    }

    /// <summary>The service and source a handle names; both null for an unknown handle.</summary>
    public (IDragService Service, object Source) ResolveDragHandle(string handle)
    {
        lock (gate)
        {
            return claims.TryGetValue(handle, out var claim) ? claim : default;
        }
    }
}
