// Back-office stand-in: the server. Kestrel on loopback HTTPS with a self-signed certificate, the
// SOAP API at /3.0/SolneniaApi.asmx, the OData contexts and the avatar image service, all over one
// in-memory store loaded from seed.json. Tests start it in-process with StartAsync; Program.cs
// starts it from the command line.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using BackOffice.Data;
using BackOffice.Images;
using BackOffice.OData;
using BackOffice.Soap;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace BackOffice
{
    public sealed class BackOfficeServer : IDisposable, IAsyncDisposable
    {
        readonly WebApplication _app;
        readonly DataStore _store;

        /// <summary>The bound base address, e.g. https://127.0.0.1:5443 (no trailing slash).</summary>
        public string BaseAddress { get; }
        public int Port { get; }
        /// <summary>The server's certificate (public and private parts).</summary>
        public X509Certificate2 Certificate { get; }
        /// <summary>Where the public certificate (PEM) was written.</summary>
        public string CertificatePath { get; }
        public BackOfficeSettings Settings { get; }
        /// <summary>Test-only: the store, to read what the app wrote (lock Store.Sync).</summary>
        public DataStore Store => _store;

        BackOfficeServer(WebApplication app, DataStore store, BackOfficeSettings settings, X509Certificate2 certificate, string certificatePath, int port)
        {
            _app = app;
            _store = store;
            Settings = settings;
            Certificate = certificate;
            CertificatePath = certificatePath;
            Port = port;
            BaseAddress = "https://127.0.0.1:" + port;
        }

        /// <summary>
        /// Starts the stand-in on 127.0.0.1 (port 0: a free port) with the given seed (null: the
        /// seed.json beside the program); other settings from the environment.
        /// </summary>
        public static Task<BackOfficeServer> StartAsync(int port = 0, string seedPath = null)
        {
            var settings = BackOfficeSettings.FromEnvironment();
            settings.Port = port;
            settings.ListenOnLocalhostName = false;
            if (seedPath != null) settings.SeedPath = seedPath;
            return StartAsync(settings);
        }

        public static async Task<BackOfficeServer> StartAsync(BackOfficeSettings settings, bool logRequests = false)
        {
            var store = new DataStore(settings.SeedPath);
            var certificate = Certificates.Current;
            var certPath = Certificates.WritePublic(certificate, settings.ResolveCertificatePath());

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(BackOfficeServer).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory,
                Args = Array.Empty<string>()
            });
            builder.Logging.ClearProviders();
            if (logRequests)
            {
                builder.Logging.AddSimpleConsole(o => o.SingleLine = true);
                builder.Logging.SetMinimumLevel(LogLevel.Warning);
            }
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Limits.MaxRequestBodySize = 16 * 1024 * 1024;
                Action<ListenOptions> https = lo => lo.UseHttps(certificate);
                k.Listen(IPAddress.Loopback, settings.Port, https);
                if (settings.ListenOnLocalhostName && settings.Port != 0)
                {
                    try { k.Listen(IPAddress.IPv6Loopback, settings.Port, https); }
                    catch (Exception) { /* no IPv6 here */ }
                }
            });

            var app = builder.Build();
            var soap = new SoapEndpoint(store, settings);
            var odata = new ODataEndpoint(store, settings);
            var images = new ImageEndpoint(store, settings);

            if (logRequests)
            {
                app.Use(async (ctx, next) =>
                {
                    await next();
                    Console.WriteLine("{0} {1}{2} -> {3}", ctx.Request.Method, ctx.Request.Path, ctx.Request.QueryString, ctx.Response.StatusCode);
                });
            }

            app.MapPost("/3.0/SolneniaApi.asmx", ctx => soap.HandleAsync(ctx));
            foreach (var name in Schema.Contexts.Keys.ToList())
            {
                app.Map("/" + name, ctx => odata.HandleAsync(ctx, name, ""));
                app.Map("/" + name + "/{**resource}", ctx => odata.HandleAsync(ctx, name, ctx.Request.Path.Value.Substring(name.Length + 1)));
            }
            images.Map(app);

            await app.StartAsync();

            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses;
            var bound = addresses.Select(a => new Uri(a.Replace("[::]", "localhost"))).First(u => u.Host == "127.0.0.1");
            return new BackOfficeServer(app, store, settings, certificate, certPath, bound.Port);
        }

        /// <summary>
        /// Test-only: gives a customer an active subscription, as a purchase outside the app would.
        /// There is no HTTP endpoint and no setting for this.
        /// </summary>
        public void GrantSubscription(int customerID, int subscriptionID)
        {
            lock (_store.Sync)
            {
                if (_store.Customer(customerID) == null) throw new ArgumentException("No customer " + customerID + " in the seed.");
                if (_store.Find("Subscriptions", subscriptionID) == null) throw new ArgumentException("No subscription " + subscriptionID + " in the seed.");
                var row = _store.Find("CustomerSubscriptions", customerID, subscriptionID);
                if (row == null)
                {
                    row = new JObject { ["CustomerID"] = customerID, ["SubscriptionID"] = subscriptionID };
                    _store.Rows("CustomerSubscriptions").Add(row);
                }
                var now = DateTime.Now;
                row["SubscriptionStatusID"] = SubscriptionRules.ActiveStatusID;
                row["StartDate"] = now.Date;
                row["ExpireDate"] = now.Date.AddYears(1);
                row["LastModifiedDate"] = now;
            }
        }

        public void Stop()
        {
            StopAsync().GetAwaiter().GetResult();
        }

        public async Task StopAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        public void Dispose()
        {
            try { Stop(); } catch (ObjectDisposedException) { }
        }

        public async ValueTask DisposeAsync()
        {
            try { await StopAsync(); } catch (ObjectDisposedException) { }
        }
    }
}
