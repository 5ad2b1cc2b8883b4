using System.Data.Common;
using Microsoft.Extensions.DependencyInjection;

namespace Ixvidor.Data;

/// <summary>Exposes registration helpers for Ixvidor database ports.</summary>
public static class DatabaseServiceCollectionExtensions
{
    /// <summary>Registers a named keyed data source, built once by the factory and disposed with the container.</summary>
    /// <param name="services">The service collection.</param>
    /// <param name="factory">The factory that builds the data source from the root service provider.</param>
    /// <param name="name">The database name; defaults to "Default".</param>
    /// <returns>The provided service collection.</returns>
    public static IServiceCollection AddDatabase(
        this IServiceCollection services,
        Func<IServiceProvider, DbDataSource> factory,
        string? name = null) =>
        services.AddKeyedSingleton(name ?? "Default", (provider, _) => factory(provider));
}
