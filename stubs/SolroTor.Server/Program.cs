// Stand-in for the servers the app talks to, none of which can be reached here: the maker's
// market data server, asset search, session update server (announcements and the support chat)
// and receipt validation (a licence server), and Slack's Web API (chat.postMessage, files.upload).
// It listens on 127.0.0.1 only and does its work on StandInData.json, which sits beside it.
// Start it with: dotnet run --project stubs/SolroTor.Server -- --urls http://127.0.0.1:5178
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using SolroTor.Shared.DTO.Accounts;
using SolroTor.Shared.DTO.MarketData;
using SolroTor.Shared.DTO.Sessions;

namespace SolroTor.Server
{
    public static class Program
    {
        /// <summary>
        /// Used when no --urls is given. The app's Config points here by default.
        /// </summary>
        public const string DefaultUrl = "http://127.0.0.1:5178";

        /// <summary>
        /// PascalCase out (property names as declared), any case in, enums as numbers: what the
        /// app's Newtonsoft defaults write and read.
        /// </summary>
        private static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true
        };

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds and starts a server on the given address and returns it once it listens. Port 0
        /// picks a free port; the address actually bound is then in the returned app's Urls.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        /// <summary>
        /// Everything it receives is kept in the Received service of the returned app.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var urls = builder.Configuration["urls"];
            if (string.IsNullOrWhiteSpace(urls))
            {
                urls = DefaultUrl;
            }

            foreach (var url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || uri.Host != "127.0.0.1")
                {
                    throw new ArgumentException($"The stand-in server listens on 127.0.0.1 only, not on {url}");
                }
            }

            builder.WebHost.UseUrls(urls);
            builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
            builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
            builder.Services.AddSingleton<Received>();

            var app = builder.Build();
            var data = StandInData.Load(Path.Combine(AppContext.BaseDirectory, "StandInData.json"));
            var received = app.Services.GetRequiredService<Received>();
            var log = app.Logger;

            // Market data: one result per requested code.
            app.MapPost("marketdata/query", async (HttpRequest http) =>
            {
                var request = await ReadJson<MarketDataRequest>(http);
                foreach (var assetRequest in request.AssetRequests ?? Array.Empty<AssetRequest>())
                    received.AssetRequests.Enqueue(assetRequest);
                var results = (request.AssetRequests ?? Array.Empty<AssetRequest>())
                    .Select(x => data.Answer(x))
                    .ToArray();
                return Results.Json(new MarketDataResponse { Results = results }, Json);
            });

            // Asset search. The app reads camelCase names here (see its ServerAssetDto).
            app.MapGet("assets/us/top", () => Results.Json(data.Search("stock", null), Json));
            app.MapGet("assets/crypto/top", () => Results.Json(data.Search("crypto", null), Json));
            app.MapGet("assets/{type}/{text}", (string type, string text) =>
                type == "stock" || type == "crypto" || type == "all"
                    ? Results.Json(data.Search(type, text), Json)
                    : Results.NotFound());

            // Session updates: keeps what arrives, answers the announcements newer than the
            // installation's last check, and echoes each new support message back once.
            app.MapPost("sessions/update", async (HttpRequest http) =>
            {
                var request = await ReadJson<PendingSessionsDto>(http);
                foreach (var session in request.Sessions ?? Array.Empty<SessionDetails>())
                {
                    if (session?.SessionId != null)
                    {
                        received.Sessions[session.SessionId] = session;
                    }
                }

                var messages = new List<Message>();
                foreach (var action in request.Actions ?? Array.Empty<UserAction>())
                {
                    received.Actions.Enqueue(action);
                    if (action.ActionName == KnownMessageActions.CreateMessage)
                    {
                        messages.Add(new Message
                        {
                            // The same action sent again gets the same id, so the app stores it once.
                            Id = $"{action.SessionId}-{action.Time}",
                            Content = action.Data1,
                            Time = action.Time,
                            From = request.InstallationId,
                            To = "Support"
                        });
                    }
                }

                return Results.Json(new SessionUpdateResponse
                {
                    Announcements = data.Announcements.Where(x => x.Time > request.LastProcessedTime).ToArray(),
                    Messages = messages.ToArray(),
                    LastCheckTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                }, Json);
            });

            // Receipt validation stands in for a licence server, so it never grants anything.
            app.MapPost("receipts/upload", async (HttpRequest http) =>
            {
                var request = await ReadJson<UploadReceiptsRequest>(http);
                var receipt = request.Receipts?.FirstOrDefault();
                return Results.Json(new UploadReceiptsResponse
                {
                    Receipt = receipt,
                    ReceiptValidation = new ReceiptValidation
                    {
                        ProductId = receipt?.ProductId,
                        State = SubscriptionState.None,
                        ServerTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                    }
                }, Json);
            });

            // Slack: keeps each post and upload and logs one line for each.
            app.MapPost("slack/api/chat.postMessage", async (HttpRequest http) =>
            {
                if (!http.HasFormContentType)
                {
                    return Results.Json(new { ok = false, error = "invalid_form_data" });
                }

                var form = await http.ReadFormAsync();
                var post = new SlackPost(form["channel"], form["text"]);
                received.SlackPosts.Enqueue(post);
                log.LogInformation("Slack chat.postMessage to {Channel}: {Text}", post.Channel, post.Text);
                return Results.Json(new { ok = true });
            });

            app.MapPost("slack/api/files.upload", async (HttpRequest http) =>
            {
                var file = http.HasFormContentType ? (await http.ReadFormAsync()).Files["file"] : null;
                if (file == null)
                {
                    return Results.Json(new { ok = false, error = "no_file_data" });
                }

                var upload = new SlackFile(http.Query["channels"], http.Query["filename"].FirstOrDefault() ?? file.FileName, file.Length);
                received.SlackFiles.Enqueue(upload);
                log.LogInformation("Slack files.upload to {Channel}: {FileName}, {Length} bytes", upload.Channels, upload.FileName, upload.Length);
                return Results.Json(new { ok = true });
            });

            return app;
        }

        /// <summary>
        /// Reads the body as JSON whatever its content type says. A body that does not parse is
        /// answered 400.
        /// </summary>
        private static async Task<T> ReadJson<T>(HttpRequest request) where T : class
        {
            try
            {
                return await JsonSerializer.DeserializeAsync<T>(request.Body, Json)
                       ?? throw new BadHttpRequestException("The body is empty");
            }
            catch (JsonException e)
            {
                throw new BadHttpRequestException("The body is not the expected JSON: " + e.Message);
            }
        }
    }

    /// <summary>
    /// What the server has received, kept in memory for the life of the process.
    /// </summary>
    public class Received
    {
        public ConcurrentDictionary<string, SessionDetails> Sessions { get; } = new ConcurrentDictionary<string, SessionDetails>();
        public ConcurrentQueue<UserAction> Actions { get; } = new ConcurrentQueue<UserAction>();
        public ConcurrentQueue<AssetRequest> AssetRequests { get; } = new ConcurrentQueue<AssetRequest>();
        public ConcurrentQueue<SlackPost> SlackPosts { get; } = new ConcurrentQueue<SlackPost>();
        public ConcurrentQueue<SlackFile> SlackFiles { get; } = new ConcurrentQueue<SlackFile>();
    }

    public record SlackPost(string Channel, string Text);

    public record SlackFile(string Channels, string FileName, long Length);

    /// <summary>
    /// The assets, daily prices and announcements of StandInData.json.
    /// </summary>
    internal class StandInData
    {
        private const string DateFormat = "yyyy-MM-dd";

        private readonly List<FileAsset> _assets;
        private readonly Dictionary<string, SortedList<DateOnly, double>> _series;

        private StandInData(List<FileAsset> assets, Dictionary<string, SortedList<DateOnly, double>> series, Announcement[] announcements)
        {
            _assets = assets;
            _series = series;
            Announcements = announcements;
        }

        public Announcement[] Announcements { get; }

        public static StandInData Load(string path)
        {
            using var document = JsonDocument.Parse(File.ReadAllText(path));
            var root = document.RootElement;
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            var assets = root.GetProperty("assets").Deserialize<List<FileAsset>>(options);
            var series = root.GetProperty("prices").Deserialize<Dictionary<string, Dictionary<string, double>>>(options)
                .ToDictionary(
                    x => x.Key,
                    x => new SortedList<DateOnly, double>(x.Value.ToDictionary(p => ParseDate(p.Key).Value, p => p.Value)));
            var announcements = root.GetProperty("announcements").Deserialize<List<FileAnnouncement>>(options)
                .Select(x => new Announcement
                {
                    Id = x.Id,
                    Title = x.Title,
                    Content = x.Content,
                    Time = x.Time.ToUnixTimeMilliseconds(),
                    MinVersion = x.MinVersion ?? "",
                    MaxVersion = x.MaxVersion ?? ""
                })
                .ToArray();
            return new StandInData(assets, series, announcements);
        }

        /// <summary>
        /// Live: the latest known price at the current time. Historical: every calendar day from
        /// FromDate to ToDate with the last price on or before it, leaving out days before the
        /// first price. An unknown code gets no prices.
        /// </summary>
        public AssetResult Answer(AssetRequest request)
        {
            var result = new AssetResult(request.Code);
            var series = Series(request.Code);
            if (request.IncludeLive && series != null)
            {
                result.LivePrice = new LivePrice
                {
                    Price = series.Values[series.Count - 1],
                    Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                };
            }

            var from = ParseDate(request.FromDate);
            var to = ParseDate(request.ToDate);
            if (from.HasValue && to.HasValue)
            {
                var prices = new List<HistoricalPrice>();
                if (series != null)
                {
                    var last = -1;
                    var first = series.Keys[0];
                    for (var day = from.Value < first ? first : from.Value; day <= to.Value; day = day.AddDays(1))
                    {
                        while (last + 1 < series.Count && series.Keys[last + 1] <= day)
                        {
                            last++;
                        }

                        prices.Add(new HistoricalPrice(series.Values[last], FormatDate(day), FormatDate(series.Keys[last])));
                    }
                }

                result.HistoricalPrices = prices.ToArray();
            }

            return result;
        }

        /// <summary>
        /// Assets of the given type ("stock", "crypto" or "all") whose code or description contains
        /// the text, ignoring case; a null text lists them all. Code matches rank above description
        /// matches.
        /// </summary>
        public object[] Search(string type, string text)
        {
            return _assets
                .Where(x => type == "all" || x.Type == type)
                .Select(x => (asset: x, relevance: text == null ? 1
                    : x.Code.Contains(text, StringComparison.OrdinalIgnoreCase) ? 2
                    : x.Description.Contains(text, StringComparison.OrdinalIgnoreCase) ? 1
                    : 0))
                .Where(x => x.relevance > 0)
                .OrderByDescending(x => x.relevance)
                .Select(x => ToServerAsset(x.asset, x.relevance))
                .ToArray();
        }

        private object ToServerAsset(FileAsset asset, int relevance)
        {
            var series = Series(asset.Code);
            var colon = asset.Code.IndexOf(':');
            return new
            {
                fullCode = asset.Code,
                exchangeName = asset.Code.Substring(0, colon),
                assetCode = asset.Code.Substring(colon + 1),
                description = asset.Description,
                latestPrice = series?.Values[series.Count - 1] ?? 0,
                latestPriceDate = series == null ? null : FormatDate(series.Keys[series.Count - 1]),
                relevance,
                currency = asset.Currency
            };
        }

        /// <summary>
        /// The prices of a code. Rates to and from pence (GBX) come from the pound's, at 100 pence
        /// a pound.
        /// </summary>
        private SortedList<DateOnly, double> Series(string code)
        {
            if (code == null)
            {
                return null;
            }

            if (_series.TryGetValue(code, out var series))
            {
                return series;
            }

            if (code.StartsWith("FOREX:") && code.Length == 12)
            {
                var from = code.Substring(6, 3);
                var to = code.Substring(9, 3);
                if (from == "GBX" && _series.TryGetValue($"FOREX:GBP{to}", out series))
                {
                    return Scaled(series, 0.01);
                }

                if (to == "GBX" && _series.TryGetValue($"FOREX:{from}GBP", out series))
                {
                    return Scaled(series, 100);
                }
            }

            return null;
        }

        private static SortedList<DateOnly, double> Scaled(SortedList<DateOnly, double> series, double factor)
        {
            return new SortedList<DateOnly, double>(series.ToDictionary(x => x.Key, x => Math.Round(x.Value * factor, 6)));
        }

        private static DateOnly? ParseDate(string text)
        {
            return DateOnly.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
                ? date
                : null;
        }

        private static string FormatDate(DateOnly date)
        {
            return date.ToString(DateFormat, CultureInfo.InvariantCulture);
        }
    }

    internal record FileAsset(string Code, string Description, string Type, string Currency);

    internal record FileAnnouncement(string Id, string Title, string Content, DateTimeOffset Time, string MinVersion, string MaxVersion);
}
