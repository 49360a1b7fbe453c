// Stand-in for the Aspen data server: the data it answers from (data/aspen-data.json, the one-minute
// bars of data/bars-1min.csv, the ticks of data/ticks.csv, the users' files under data/clientdata/).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace AspenServer
{
    public sealed class Account
    {
        public string Login;
        public string Password;
        public int Features;
        public string Profile;
    }

    public sealed class SymbolInfo
    {
        public string Symbol;
        public int Inum;
        public string Name;
        public string Exchange;
        public int Units;
        public int HolidayId;
        /// <summary>the symbol's fundamentals, names and values (none where the data file gives none)</summary>
        public Dictionary<string, string> Fundamentals;
    }

    public sealed class Bar
    {
        public DateTime Time;
        public int Open, High, Low, Close;
        public long Volume;
    }

    public sealed class Tick
    {
        public DateTime Time;
        public int Price;
        public long Volume;
        public char Bate;
    }

    public sealed class NewsStory
    {
        public int Id;
        public int Feed;
        public DateTime Time;
        public string Title;
        public string Story;
        public string Categories;
        public string[] Keywords;
    }

    public sealed class FFPage
    {
        public int Page;
        public DateTime Time;
        public string[] Rows;
        /// <summary>FFPageHolder's flags: wrap (bit 0 unicode, the wrap from bit 5), rtffcset (bit 0 quote page, bit 8 real-time, the character set from bit 9)</summary>
        public int Wrap, RtffCSet;
    }

    public sealed class Exchange
    {
        public string Name;
        public string Description;
        public int HolidayId;
        public int Type;
        public int[][] Sessions;
    }

    public sealed class HolidayList
    {
        public int Id;
        public string Name;
        public DateTime[] Dates;
    }

    public sealed class ServerData
    {
        public JsonElement Server;
        public readonly List<Account> Accounts = new List<Account>();
        public readonly List<SymbolInfo> Symbols = new List<SymbolInfo>();
        public readonly List<HolidayList> Holidays = new List<HolidayList>();
        public readonly List<NewsStory> News = new List<NewsStory>();
        public readonly List<FFPage> Pages = new List<FFPage>();
        /// <summary>the alerts sent to each session at its login ("source:text", optionally "|foreground|background")</summary>
        public readonly List<string> Alerts = new List<string>();
        public readonly List<Exchange> Exchanges = new List<Exchange>();
        public readonly Dictionary<string, List<Bar>> Bars = new Dictionary<string, List<Bar>>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, List<Tick>> Ticks = new Dictionary<string, List<Tick>>(StringComparer.OrdinalIgnoreCase);
        public string ClientDataFolder;

        public static ServerData Load(string folder)
        {
            var data = new ServerData();
            JsonElement root = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "aspen-data.json"))).RootElement;
            data.Server = root.GetProperty("server");
            foreach (JsonElement a in root.GetProperty("accounts").EnumerateArray())
                data.Accounts.Add(new Account { Login = a.GetProperty("login").GetString(), Password = a.GetProperty("password").GetString(), Features = a.GetProperty("features").GetInt32(), Profile = a.GetProperty("profile").GetString() });
            foreach (JsonElement s in root.GetProperty("symbols").EnumerateArray())
                data.Symbols.Add(new SymbolInfo { Symbol = s.GetProperty("symbol").GetString(), Inum = s.GetProperty("inum").GetInt32(), Name = s.GetProperty("name").GetString(), Exchange = s.GetProperty("exchange").GetString(), Units = s.GetProperty("units").GetInt32(), HolidayId = s.GetProperty("holidayId").GetInt32(),
                    Fundamentals = s.TryGetProperty("fundamentals", out JsonElement fund) ? fund.EnumerateObject().ToDictionary(f => f.Name, f => f.Value.GetString()) : new Dictionary<string, string>() });
            foreach (JsonElement h in root.GetProperty("holidays").EnumerateArray())
                data.Holidays.Add(new HolidayList { Id = h.GetProperty("id").GetInt32(), Name = h.GetProperty("name").GetString(), Dates = h.GetProperty("dates").EnumerateArray().Select(d => DateTime.ParseExact(d.GetString(), "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToArray() });
            foreach (JsonElement n in root.GetProperty("news").EnumerateArray())
                data.News.Add(new NewsStory { Id = n.GetProperty("id").GetInt32(), Feed = n.GetProperty("feed").GetInt32(), Time = DateTime.ParseExact(n.GetProperty("time").GetString(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), Title = n.GetProperty("title").GetString(), Story = n.GetProperty("story").GetString(), Categories = n.GetProperty("categories").GetString(), Keywords = n.GetProperty("keywords").EnumerateArray().Select(k => k.GetString()).ToArray() });
            foreach (JsonElement e in root.GetProperty("exchanges").EnumerateArray())
                data.Exchanges.Add(new Exchange { Name = e.GetProperty("name").GetString(), Description = e.GetProperty("description").GetString(), HolidayId = e.GetProperty("holidayId").GetInt32(), Type = e.GetProperty("type").GetInt32(), Sessions = e.GetProperty("sessions").EnumerateArray().Select(x => x.EnumerateArray().Select(v => v.GetInt32()).ToArray()).ToArray() });
            foreach (JsonElement pg in root.GetProperty("pages").EnumerateArray())
                data.Pages.Add(new FFPage { Page = pg.GetProperty("page").GetInt32(), Time = DateTime.ParseExact(pg.GetProperty("time").GetString(), "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), Rows = pg.GetProperty("rows").EnumerateArray().Select(r => r.GetString()).ToArray(),
                    Wrap = pg.TryGetProperty("wrap", out JsonElement wrap) ? wrap.GetInt32() : 0, RtffCSet = pg.TryGetProperty("rtffcset", out JsonElement rtffcset) ? rtffcset.GetInt32() : 0 });
            data.Pages.Sort((a, b) => a.Page.CompareTo(b.Page));
            if (root.TryGetProperty("alerts", out JsonElement alerts))
                data.Alerts.AddRange(alerts.EnumerateArray().Select(a => a.GetString()));
            foreach (string[] f in ReadCsv(Path.Combine(folder, "bars-1min.csv")))
                Add(data.Bars, f[0], new Bar { Time = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), Open = int.Parse(f[2]), High = int.Parse(f[3]), Low = int.Parse(f[4]), Close = int.Parse(f[5]), Volume = long.Parse(f[6]) });
            foreach (string[] f in ReadCsv(Path.Combine(folder, "ticks.csv")))
                Add(data.Ticks, f[0], new Tick { Time = DateTime.ParseExact(f[1], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), Price = int.Parse(f[2]), Volume = long.Parse(f[3]), Bate = f[4][0] });
            data.ClientDataFolder = Path.Combine(folder, "clientdata");
            return data;
        }

        private static IEnumerable<string[]> ReadCsv(string file)
        {
            foreach (string line in File.ReadLines(file))
                if (line.Length > 0 && line[0] != '#')
                    yield return line.Split(',');
        }

        private static void Add<T>(Dictionary<string, List<T>> map, string key, T value)
        {
            List<T> list;
            if (!map.TryGetValue(key, out list))
                map[key] = list = new List<T>();
            list.Add(value);
        }

        public Account FindAccount(string login)
        {
            return Accounts.FirstOrDefault(a => string.Equals(a.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public SymbolInfo FindSymbol(string symbol)
        {
            return Symbols.FirstOrDefault(s => string.Equals(s.Symbol, symbol, StringComparison.OrdinalIgnoreCase));
        }

        public SymbolInfo FindInum(int inum)
        {
            return Symbols.FirstOrDefault(s => s.Inum == inum);
        }

        /// <summary>
        /// The one-minute bars of symbol aggregated to barWidth minutes (1440: daily bars), each bar stamped
        /// with its first minute (a daily bar with its date); only bars within start..end.
        /// Intraday bars are counted from each day's first minute, so no bar spans two sessions.
        /// </summary>
        public List<Bar> Aggregate(string symbol, int barWidth, DateTime start, DateTime end)
        {
            var result = new List<Bar>();
            List<Bar> minutes;
            if (!Bars.TryGetValue(symbol, out minutes))
                return result;
            Bar current = null;
            DateTime dayOpen = DateTime.MinValue;
            foreach (Bar m in minutes)
            {
                DateTime stamp;
                if (barWidth >= 1440)
                    stamp = m.Time.Date;
                else
                {
                    if (m.Time.Date != dayOpen.Date)
                        dayOpen = m.Time;
                    stamp = dayOpen.AddMinutes((int)(m.Time - dayOpen).TotalMinutes / barWidth * barWidth);
                }
                if (current == null || current.Time != stamp)
                {
                    current = new Bar { Time = stamp, Open = m.Open, High = m.High, Low = m.Low, Close = m.Close, Volume = 0 };
                    if (stamp >= start && stamp <= end)
                        result.Add(current);
                }
                current.High = Math.Max(current.High, m.High);
                current.Low = Math.Min(current.Low, m.Low);
                current.Close = m.Close;
                current.Volume += m.Volume;
            }
            return result;
        }

        /// <summary>the latest day's fields of a symbol: last trade, its size and time, previous close, open, high, low, volume, bid and ask</summary>
        public Dictionary<string, long> Fields(SymbolInfo symbol)
        {
            var fields = new Dictionary<string, long>();
            List<Bar> minutes;
            if (!Bars.TryGetValue(symbol.Symbol, out minutes) || minutes.Count == 0)
                return fields;
            DateTime lastDay = minutes[minutes.Count - 1].Time.Date;
            List<Bar> today = minutes.Where(b => b.Time.Date == lastDay).ToList();
            Bar before = minutes.LastOrDefault(b => b.Time.Date < lastDay);
            fields["open"] = today[0].Open;
            fields["high"] = today.Max(b => b.High);
            fields["low"] = today.Min(b => b.Low);
            fields["trade"] = today[today.Count - 1].Close;
            fields["volume"] = today.Sum(b => b.Volume);
            fields["time"] = (long)(today[today.Count - 1].Time.TimeOfDay.TotalMinutes);
            fields["prev"] = before != null ? before.Close : today[0].Open;
            List<Tick> ticks;
            if (Ticks.TryGetValue(symbol.Symbol, out ticks))
            {
                Tick bid = ticks.LastOrDefault(t => t.Bate == 'B');
                Tick ask = ticks.LastOrDefault(t => t.Bate == 'A');
                Tick trade = ticks.LastOrDefault(t => t.Bate == 'T');
                if (bid != null) fields["bid"] = bid.Price;
                if (ask != null) fields["ask"] = ask.Price;
                if (trade != null) fields["tradesize"] = trade.Volume;
            }
            return fields;
        }
    }
}
