namespace Selbevex.Services;

/// <summary>Where the program's services are found.</summary>
public static class ServiceHost
{
    public static ServiceRegistry Registry { get; set; }
}
