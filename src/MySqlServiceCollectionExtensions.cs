/*
 * Registers a MySQL data source under a database name by handing a factory to AddDatabase. Both
 * public overloads lead into RegisterDatabase, whose factory resolves configuration and logging
 * from the provider. It then builds a builder from the named connection string, applies logging
 * and then the caller's callback, and builds the source. Missing, blank or unparsable connection
 * strings surface as InvalidOperationException naming the ConnectionStrings key.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixvidor.Data.MySql;

/// <summary>Exposes registration helpers for MySQL-backed Ixvidor database ports.</summary>
public static class MySqlServiceCollectionExtensions
{
    /// <summary>Registers a named keyed MySqlConnector data source.</summary>
    /// <param name="services">The service collection.</param>
    /// <param name="name">The database name and connection-string name; defaults to "Default".</param>
    /// <param name="configure">The optional builder customization callback.</param>
    /// <returns>The provided service collection.</returns>
    public static IServiceCollection AddMySqlDatabase(
        this IServiceCollection services,
        string? name = null,
        Action<MySqlConnector.MySqlDataSourceBuilder>? configure = null) =>
        RegisterDatabase(services, name, configure is null ? null : (_, builder) =>
        {
            // The builder-only callback is adapted to the two-argument form and ignores the
            // provider; a null callback stays null, so no customization runs.
            configure(builder);
        });

    /// <summary>Registers a named keyed MySqlConnector data source with access to the root service provider.</summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configure">The builder customization callback.</param>
    /// <param name="name">The database name and connection-string name; defaults to "Default".</param>
    /// <returns>The provided service collection.</returns>
    public static IServiceCollection AddMySqlDatabase(
        this IServiceCollection services,
        Action<IServiceProvider, MySqlConnector.MySqlDataSourceBuilder> configure,
        string? name = null)
    {
        // Unlike the builder-only overload, this one needs a callback, so null throws here.
        ArgumentNullException.ThrowIfNull(configure);
        return RegisterDatabase(services, name, configure);
    }

    private static IServiceCollection RegisterDatabase(
        IServiceCollection services,
        string? name,
        Action<IServiceProvider, MySqlConnector.MySqlDataSourceBuilder>? configure)
    {
        ArgumentNullException.ThrowIfNull(services);

        return services.AddDatabase(provider =>
        {
            // A null name reads ConnectionStrings:Default, but the raw name, possibly null, is
            // what goes to AddDatabase.
            var builder = ReadBuilder(provider.GetRequiredService<IConfiguration>(), name ?? "Default");
            builder.UseLoggerFactory(provider.GetRequiredService<ILoggerFactory>());
            // Runs after the logger factory is set, so the callback can replace it.
            configure?.Invoke(provider, builder);
            return builder.Build();
        }, name);
    }

    private static MySqlConnector.MySqlDataSourceBuilder ReadBuilder(IConfiguration configuration, string name)
    {
        var connectionString = configuration.GetConnectionString(name);
        // A whitespace-only value such as "  " counts as missing.
        if (string.IsNullOrWhiteSpace(connectionString))
        {
            throw new InvalidOperationException($"ConnectionStrings:{name} must be configured for the MySQL database.");
        }

        try
        {
            return new MySqlConnector.MySqlDataSourceBuilder(connectionString);
        }
        catch (Exception exception) when (exception is ArgumentException or FormatException or OverflowException)
        {
            // Only argument, format and overflow errors become this message; other exceptions
            // propagate unchanged.
            throw new InvalidOperationException($"ConnectionStrings:{name} is not a valid MySQL connection string.");
        }
    }
}
