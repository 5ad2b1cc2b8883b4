/*
 * Tests the MySQL registration extensions by building a container with in-memory configuration and
 * this class as logger provider, then resolving the keyed DbDataSource. The tests check its
 * connection string, the logger categories requested and the errors raised for missing or
 * malformed connection strings. Bad configuration is reported when the data source is resolved,
 * not when it is registered.
 */
using System.Data.Common;
using Ixvidor.Data.MySql;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MySqlConnector;
using Xunit;

public class MySqlServiceCollectionExtensionsTests : ILoggerProvider
{
    /// <summary>
    /// Collects every category passed to CreateLogger; xUnit creates a new instance per test, so
    /// entries never carry over between tests.
    /// </summary>
    private readonly List<string> categories = [];

    public ILogger CreateLogger(string categoryName)
    {
        categories.Add(categoryName);
        return NullLogger.Instance;
    }

    public void Dispose() { }

    private ServiceCollection Services(string name, string? connectionString)
    {
        var services = new ServiceCollection();
        // The connection string key follows the name, so "Reports" yields
        // ConnectionStrings:Reports; "Db" is read only by the provider-callback test.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection([new($"ConnectionStrings:{name}", connectionString), new("Db", "reports")])
            .Build());
        // Registering this instance is what lets categories capture the data source's logger
        // category.
        services.AddLogging(logging => logging.AddProvider(this));
        return services;
    }

    [Fact]
    public void BuilderOverloadRegistersDefaultWithLoggingAndCallback()
    {
        var services = Services("Default", "Server=localhost");
        services.AddMySqlDatabase(configure: builder => builder.ConnectionStringBuilder.Database = "shop");
        using var provider = services.BuildServiceProvider();

        var dataSource = Assert.IsType<MySqlDataSource>(provider.GetRequiredKeyedService<DbDataSource>("Default"));

        // The configured "Server=localhost" is kept and the callback adds Database=shop.
        Assert.Equal("Server=localhost;Database=shop", dataSource.ConnectionString);
        Assert.Contains("MySqlConnector.MySqlDataSource", categories);
    }

    [Fact]
    public void ProviderOverloadRegistersUnderNameWithProviderCallback()
    {
        var services = Services("Reports", "Server=localhost");
        services.AddMySqlDatabase((provider, builder) => builder.ConnectionStringBuilder.Database = provider.GetRequiredService<IConfiguration>()["Db"], "Reports");
        using var provider = services.BuildServiceProvider();

        Assert.Equal("Server=localhost;Database=reports", provider.GetRequiredKeyedService<DbDataSource>("Reports").ConnectionString);
    }

    [Theory]
    [InlineData(null, null, "ConnectionStrings:Default must be configured")]
    [InlineData("Reports", "  ", "ConnectionStrings:Reports must be configured")]
    [InlineData("Reports", "Server=localhost;Port=abc", "ConnectionStrings:Reports is not a valid")]
    public void BadConnectionStringThrowsNamingTheKeyOnResolve(string? name, string? connectionString, string message)
    {
        // A null name is resolved under "Default", both here and on the next line.
        using var provider = Services(name ?? "Default", connectionString).AddMySqlDatabase(name).BuildServiceProvider();

        // Whitespace-only "  " counts as unconfigured, just like null.
        var exception = Assert.Throws<InvalidOperationException>(() => provider.GetRequiredKeyedService<DbDataSource>(name ?? "Default"));
        Assert.StartsWith(message, exception.Message);
    }

    [Fact]
    public void ProviderOverloadRejectsNullCallback() =>
        Assert.Throws<ArgumentNullException>(() => new ServiceCollection().AddMySqlDatabase((Action<IServiceProvider, MySqlDataSourceBuilder>)null!));
}
