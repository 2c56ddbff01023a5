// Stand-in for the business data server's storage and query engine: the seed (seed.json) held in memory,
// with where/sort/row-count queries, dashboard tile figures, saves and action runs computed on each request.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OBRIRIO.TCP.Shared.Enums;
using OBRIRIO.WEB.Shared.Enums;
using OBRIRIO.WEB.Shared.Models;

namespace DataServer;

/// <summary>A request the server refuses; the message goes to the client as {"Message": ...}.</summary>
public class ProblemException(string message, int status = 400) : Exception(message)
{
    public int Status { get; } = status;
}

public class SeedUser
{
    public string UserName { get; set; }
    public string Email { get; set; }
    public string Password { get; set; }
    public string Organization { get; set; }
    public string CountryCode { get; set; }
    public List<int> Workspaces { get; set; } = [];
}

public class Country
{
    public string Code { get; set; }
    public string Name { get; set; }
}

public class SeedImage
{
    public Guid Gid { get; set; }
    public string Color { get; set; }
}

public class SeedWorkspace
{
    public int ID { get; set; }
    public string Name { get; set; }
    public Guid GIDImage { get; set; }
    public DateTime DatCreated { get; set; }
}

public class SeedDataSet
{
    public int ID { get; set; }
    public int Workspace { get; set; }
    public string Name { get; set; }
    public string Key { get; set; }
    public List<sDCol> Fields { get; set; } = [];
    public List<Dictionary<string, object>> Rows { get; set; } = [];
}

/// <summary>A check on a parameter before a save or run: the value must be a number of at least Min.</summary>
public class SeedRule
{
    public string Column { get; set; }
    public decimal Min { get; set; }
}

/// <summary>An Automatization's computed column: Target = (Source Cond Value) for each row it touches.</summary>
public class SeedCompute
{
    public string Target { get; set; }
    public string Source { get; set; }
    public string Cond { get; set; }
    public object Value { get; set; }
}

public class SeedAction : sAction
{
    /// <summary>The data set whose actions list this action.</summary>
    public int Set { get; set; }
    public List<SeedRule> Rules { get; set; } = [];
    /// <summary>Values a DataRepeater gives the new row ("@now" = the current time).</summary>
    public Dictionary<string, object> Defaults { get; set; } = [];
    public SeedCompute Compute { get; set; }

    public sAction ToDto() => new()
    {
        ID = ID, Name = Name, ShortName = ShortName, ARender = ARender, AType = AType,
        DstType = DstType, IDDst = IDDst, AtColumn = AtColumn, Image = Image
    };
}

public class SeedItem
{
    public int ID { get; set; }
    public string Name { get; set; }
    public int IDSet { get; set; }
    public enTileType TileType { get; set; }
    public Guid? Image { get; set; }
    /// <summary>Tile texts with figures of the item's data set: {count}, {sum:Col}, {avg:Col}, {min:Col}, {max:Col}.</summary>
    public string Text1 { get; set; }
    public string Text2 { get; set; }
    /// <summary>Value rows: one per distinct PGroup value, P2Value = the PValue figure of that group, biggest first.</summary>
    public string PGroup { get; set; }
    public string PValue { get; set; }
    public int PTop { get; set; }
    public List<int> Actions { get; set; } = [];
}

public class SeedDash
{
    public int ID { get; set; }
    public int Workspace { get; set; }
    public string Name { get; set; }
    public int NavLevel { get; set; }
    public List<SeedItem> Items { get; set; } = [];
}

public class SeedFeedItem
{
    public string Title { get; set; }
    public string Link { get; set; }
    public string Description { get; set; }
    public DateTime PubDate { get; set; }
    public Guid? Image { get; set; }
}

public class SeedFeed
{
    public int ID { get; set; }
    public string Name { get; set; }
    /// <summary>When set, the feed's URL answers this error instead of XML.</summary>
    public string Error { get; set; }
    public List<SeedFeedItem> Items { get; set; } = [];
}

public class Seed
{
    public List<SeedUser> Users { get; set; } = [];
    public List<int> SignUpWorkspaces { get; set; } = [];
    public List<Country> Countries { get; set; } = [];
    public List<SeedImage> Images { get; set; } = [];
    public List<SeedWorkspace> Workspaces { get; set; } = [];
    public List<SeedDataSet> DataSets { get; set; } = [];
    public List<SeedAction> Actions { get; set; } = [];
    public List<SeedDash> Dashboards { get; set; } = [];
    public List<SeedFeed> Feeds { get; set; } = [];
}

public class DataQuery
{
    public List<EParams> qWhere { get; set; }
    public List<EParams> qOrder { get; set; }
    public List<EParams> Params { get; set; }
    public int qRowsCount { get; set; }
}

public class RunResult
{
    public string Status { get; set; }
    public string Message { get; set; }
}

public class DataStore
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public Seed Seed { get; }
    readonly object _lock = new();
    readonly Dictionary<string, SeedUser> _tokens = [];
    readonly Dictionary<Guid, RunResult> _runs = [];

    public DataStore(Seed seed)
    {
        Seed = seed;
        // Seed values are JSON; each is held as the CLR type of its field from here on.
        foreach (var set in seed.DataSets)
            foreach (var row in set.Rows)
                foreach (var f in set.Fields)
                    row[f.SysName] = ToTyped(row.GetValueOrDefault(f.SysName), f);
    }

    public static DataStore Load(string path) => new(JsonConvert.DeserializeObject<Seed>(File.ReadAllText(path)));

    public T Locked<T>(Func<T> f) { lock (_lock) return f(); }

    // ---------------- users ----------------

    public string Login(string user, string password)
    {
        var u = Seed.Users.FirstOrDefault(x => string.Equals(x.UserName, user?.Trim(), StringComparison.OrdinalIgnoreCase)
                                             || string.Equals(x.Email, user?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (u == null || u.Password != password)
            throw new ProblemException("Wrong user name or password.", 401);
        var token = Guid.NewGuid().ToString("N");
        _tokens[token] = u;
        return token;
    }

    public SeedUser UserOf(string token) => token != null && _tokens.TryGetValue(token, out var u) ? u : null;

    public void Logout(string token) => _tokens.Remove(token ?? "");

    /// <summary>The rule SignUpPage states: 6 to 30 characters, a lowercase and an uppercase letter, a digit.</summary>
    public string SignUp(string email, string password, string confirm, string organization, string countryCode)
    {
        email = email?.Trim();
        if (string.IsNullOrEmpty(email) || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            throw new ProblemException("Enter a valid e-mail address.");
        if (Seed.Users.Any(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) || string.Equals(u.UserName, email, StringComparison.OrdinalIgnoreCase)))
            throw new ProblemException($"An account for {email} already exists.");
        if (password == null || password.Length < 6 || password.Length > 30)
            throw new ProblemException("Password length must be between 6 to 30 characters.");
        if (!password.Any(char.IsLower))
            throw new ProblemException("Password requires a lowercase character.");
        if (!password.Any(char.IsDigit))
            throw new ProblemException("Password requires at least 1 digit.");
        if (!password.Any(char.IsUpper))
            throw new ProblemException("Password requires an uppercase character.");
        if (password != confirm)
            throw new ProblemException("Password and confirmation do not match.");
        if (string.IsNullOrWhiteSpace(organization))
            throw new ProblemException("Enter the organization name.");
        var country = Seed.Countries.FirstOrDefault(c => string.Equals(c.Code, countryCode, StringComparison.OrdinalIgnoreCase));
        if (country == null)
            throw new ProblemException("Choose a country.");
        Seed.Users.Add(new SeedUser
        {
            UserName = email, Email = email, Password = password, Organization = organization.Trim(),
            CountryCode = country.Code, Workspaces = [.. Seed.SignUpWorkspaces]
        });
        return $"Account {email} for {organization.Trim()} ({country.Name}) created.";
    }

    // ---------------- workspaces, dashboards ----------------

    public SeedWorkspace Workspace(SeedUser u, int wid) =>
        u.Workspaces.Contains(wid) ? Seed.Workspaces.FirstOrDefault(w => w.ID == wid) ?? throw new ProblemException("No such workspace.", 404)
                                   : throw new ProblemException("No such workspace.", 404);

    public SeedDataSet DataSet(int wid, int sid) =>
        Seed.DataSets.FirstOrDefault(s => s.ID == sid && s.Workspace == wid) ?? throw new ProblemException($"No data set {sid} in workspace {wid}.", 404);

    public sDashItem ItemDto(SeedItem i, int wid, string baseUrl, bool withData, IList<EParams> pars) => new()
    {
        ID = i.ID,
        Name = i.Name,
        IDSet = i.IDSet,
        TileType = i.TileType,
        ImageSrc = i.Image == null ? null : ImageUrl(baseUrl, i.Image.Value),
        ItemData = withData ? TileData(i, DataSet(wid, i.IDSet), pars) : null,
        Actions = [.. i.Actions.Select(id => Seed.Actions.First(a => a.ID == id).ToDto())]
    };

    DashItemData TileData(SeedItem item, SeedDataSet set, IList<EParams> pars)
    {
        var rows = Restrict(set, set.Rows, pars).ToList();
        var data = new DashItemData { Text1 = Fill(item.Text1, set, rows), Text2 = Fill(item.Text2, set, rows) };
        if (item.PGroup != null)
        {
            var values = rows.GroupBy(r => Text(r.GetValueOrDefault(item.PGroup)))
                .Select(g => new DashItemValue { P1Value = g.Key, P2Value = Figure(item.PValue ?? "count", set, g.ToList()) })
                .OrderByDescending(v => Convert.ToDecimal(v.P2Value ?? 0m, Inv)).ThenBy(v => (string)v.P1Value);
            data.PValues = [.. item.PTop > 0 ? values.Take(item.PTop) : values];
        }
        return data;
    }

    static string Fill(string template, SeedDataSet set, List<Dictionary<string, object>> rows) =>
        template == null ? null : Regex.Replace(template, @"\{([^}]+)\}", m => Text(Figure(m.Groups[1].Value, set, rows)));

    /// <summary>count, or sum:/avg:/min:/max: of a column, over the rows.</summary>
    static object Figure(string spec, SeedDataSet set, List<Dictionary<string, object>> rows)
    {
        if (spec == "count") return rows.Count;
        var parts = spec.Split(':', 2);
        if (parts.Length != 2 || set.Fields.All(f => f.SysName != parts[1])) return "?";
        var nums = rows.Select(r => r.GetValueOrDefault(parts[1])).Where(v => v != null).Select(v => Convert.ToDecimal(v, Inv)).ToList();
        if (nums.Count == 0) return parts[0] == "sum" ? 0m : null;
        var result = parts[0] switch
        {
            "sum" => nums.Sum(),
            "avg" => nums.Average(),
            "min" => nums.Min(),
            "max" => nums.Max(),
            _ => 0m
        };
        return Math.Round(result, 2);
    }

    // ---------------- data set queries ----------------

    /// <summary>Rows matching the key parameters, the where conditions, sorted; Count = all matching rows.</summary>
    public (List<Dictionary<string, object>> Rows, int Count) Query(SeedDataSet set, DataQuery q)
    {
        IEnumerable<Dictionary<string, object>> rows = Restrict(set, set.Rows, q.Params);
        foreach (var w in q.qWhere ?? [])
        {
            var cond = Condition(set, w);
            rows = rows.Where(cond);
        }

        IOrderedEnumerable<Dictionary<string, object>> sorted = null;
        foreach (var o in q.qOrder ?? [])
        {
            var col = Field(set, o.ValName ?? o.ParName).SysName;
            var desc = string.Equals(o.Cond?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase);
            var cmp = Comparer<object>.Create(Compare);
            sorted = sorted == null
                ? (desc ? rows.OrderByDescending(r => r.GetValueOrDefault(col), cmp) : rows.OrderBy(r => r.GetValueOrDefault(col), cmp))
                : (desc ? sorted.ThenByDescending(r => r.GetValueOrDefault(col), cmp) : sorted.ThenBy(r => r.GetValueOrDefault(col), cmp));
        }
        var all = (sorted ?? rows).ToList();
        return (q.qRowsCount > 0 ? all.Take(q.qRowsCount).ToList() : all, all.Count);
    }

    /// <summary>Key parameters restrict by equality; a parameter naming no field of the set is ignored.</summary>
    static IEnumerable<Dictionary<string, object>> Restrict(SeedDataSet set, IEnumerable<Dictionary<string, object>> rows, IEnumerable<EParams> pars)
    {
        foreach (var p in pars ?? [])
        {
            var f = set.Fields.FirstOrDefault(x => x.SysName == (p.ParName ?? p.ValName));
            if (f == null) continue;
            var val = ToTyped(p.Val, f);
            rows = rows.Where(r => Compare(r.GetValueOrDefault(f.SysName), val) == 0);
        }
        return rows;
    }

    static sDCol Field(SeedDataSet set, string name) =>
        set.Fields.FirstOrDefault(f => f.SysName == name) ?? throw new ProblemException($"{set.Name} has no field '{name}'.");

    static bool IsImage(sDCol f) => f.Proto != null && f.Proto.StartsWith("isimage");

    Func<Dictionary<string, object>, bool> Condition(SeedDataSet set, EParams w)
    {
        if (w.ValName == "__whereany")
        {
            var text = Text(w.Val) ?? "";
            var textFields = set.Fields.Where(f => (f.DType ?? enDataType.String) == enDataType.String && !IsImage(f)).Select(f => f.SysName).ToList();
            return r => textFields.Any(c => Text(r.GetValueOrDefault(c))?.Contains(text, StringComparison.OrdinalIgnoreCase) == true);
        }

        var field = Field(set, w.ValName ?? w.ParName);
        var col = field.SysName;
        var op = (w.Cond ?? "=").Trim().ToUpperInvariant();
        if (op == "LIKE")
        {
            var pattern = "^" + Regex.Escape(Text(w.Val) ?? "").Replace("%", ".*").Replace("_", ".") + "$";
            var re = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return r => re.IsMatch(Text(r.GetValueOrDefault(col)) ?? "");
        }

        var val = ToTyped(w.Val, field);
        return op switch
        {
            "=" => r => Compare(r.GetValueOrDefault(col), val) == 0,
            "<>" => r => Compare(r.GetValueOrDefault(col), val) != 0,
            ">" => r => r.GetValueOrDefault(col) != null && val != null && Compare(r.GetValueOrDefault(col), val) > 0,
            "<" => r => r.GetValueOrDefault(col) != null && val != null && Compare(r.GetValueOrDefault(col), val) < 0,
            ">=" => r => r.GetValueOrDefault(col) != null && val != null && Compare(r.GetValueOrDefault(col), val) >= 0,
            "<=" => r => r.GetValueOrDefault(col) != null && val != null && Compare(r.GetValueOrDefault(col), val) <= 0,
            _ => throw new ProblemException($"Unknown condition '{w.Cond}'.")
        };
    }

    /// <summary>Nulls first; numbers by value; text without regard to case.</summary>
    static int Compare(object a, object b)
    {
        if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
        if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, Inv).CompareTo(Convert.ToDecimal(b, Inv));
        if (a is string || b is string) return string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        return a is IComparable ca && a.GetType() == b.GetType() ? ca.CompareTo(b) : string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
    }

    static bool IsNumber(object o) => o is long or int or short or byte or decimal or double or float;

    /// <summary>Text form of a value, as LIKE, the full-text search and tile texts see it.</summary>
    public static string Text(object v) => v switch
    {
        null => null,
        DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", Inv),
        bool b => b ? "true" : "false",
        decimal m => m.ToString("0.##", Inv),
        double d => d.ToString("0.###", Inv),
        IFormattable f => f.ToString(null, Inv),
        _ => v.ToString()
    };

    /// <summary>Converts a value from JSON or from the user's text to the CLR type of the field; refuses what does not fit.</summary>
    public static object ToTyped(object v, sDCol f)
    {
        if (v is JValue jv) v = jv.Value;
        if (v is JToken) throw new ProblemException($"{f.PubName}: a single value is expected.");
        if (v == null) return null;
        var type = f.DType ?? enDataType.String;
        if (v is string s0 && string.IsNullOrWhiteSpace(s0) && type != enDataType.String) return null;
        switch (type)
        {
            case enDataType.Boolean:
                if (v is bool b) return b;
                var bs = Text(v).Trim().ToLowerInvariant();
                if (bs is "true" or "1" or "yes") return true;
                if (bs is "false" or "0" or "no") return false;
                throw new ProblemException($"{f.PubName}: '{v}' is not true or false.");
            case enDataType.Byte:
            case enDataType.Int16:
            case enDataType.Int32:
            case enDataType.Int64:
            case enDataType.Int:
                var n = Number(v, f);
                if (n != decimal.Truncate(n)) throw new ProblemException($"{f.PubName}: '{Text(v)}' is not a whole number.");
                if (n < long.MinValue || n > long.MaxValue) throw new ProblemException($"{f.PubName}: '{Text(v)}' is out of range.");
                return (long)n;
            case enDataType.Decimal:
                return Number(v, f);
            case enDataType.Float:
            case enDataType.Double:
                return (double)Number(v, f);
            case enDataType.DateTime:
                if (v is DateTime dt) return dt;
                if (v is DateTimeOffset dto) return dto.DateTime;
                if (DateTime.TryParse(Text(v), Inv, DateTimeStyles.AllowWhiteSpaces, out var parsed)) return parsed;
                throw new ProblemException($"{f.PubName}: '{v}' is not a date.");
            default:
                if (IsImage(f) && v is string url && Regex.Match(url, @"/img/([0-9a-fA-F-]{36})\.png$") is { Success: true } m)
                    return m.Groups[1].Value;
                return v is DateTime d2 ? d2.ToString("s", Inv) : Text(v);
        }
    }

    static decimal Number(object v, sDCol f)
    {
        if (IsNumber(v)) return Convert.ToDecimal(v, Inv);
        var s = Text(v).Trim();
        if (!s.Contains('.') && s.Count(c => c == ',') == 1) s = s.Replace(',', '.');
        if (decimal.TryParse(s, NumberStyles.Float, Inv, out var n)) return n;
        throw new ProblemException($"{f.PubName}: '{v}' is not a number.");
    }

    /// <summary>A row as the client gets it: image fields as absolute URLs of this server.</summary>
    public DataRecord RecordDto(SeedDataSet set, Dictionary<string, object> row, string baseUrl)
    {
        var rec = new DataRecord();
        foreach (var f in set.Fields)
        {
            var v = row.GetValueOrDefault(f.SysName);
            rec.Values[f.SysName] = IsImage(f) && v is string g && Guid.TryParse(g, out var gid) ? ImageUrl(baseUrl, gid) : v;
        }
        return rec;
    }

    public static string ImageUrl(string baseUrl, Guid gid) => $"{baseUrl}/img/{gid}.png";

    // ---------------- saving and runs ----------------

    /// <summary>Applies an action's parameters (edit: update or insert; DataRepeater: copy a row;
    /// Automatization: update and recompute) and records the run's result under a new id.</summary>
    public Guid Save(SeedUser u, int wid, aPars p)
    {
        var action = Seed.Actions.FirstOrDefault(a => a.ID == p.IDObject) ?? throw new ProblemException($"No action {p.IDObject}.");
        if (p.IDCust != 0 && p.IDCust != wid)
            throw new ProblemException($"The request is for workspace {p.IDCust}, not {wid}.");
        if (action.AType is not (enActionType.edit or enActionType.DataRepeater or enActionType.Automatization))
            throw new ProblemException($"Action {action.Name} does not save data.");
        // The destination data set must be in this workspace.
        var set = DataSet(wid, action.IDDst);

        var runId = Guid.NewGuid();
        try
        {
            var message = Apply(action, set, p.Params ?? []);
            _runs[runId] = new RunResult { Status = "finished", Message = message };
        }
        catch (ProblemException e) when (action.AType != enActionType.edit)
        {
            // A background run is accepted; its failure and reason are its result.
            _runs[runId] = new RunResult { Status = "failed", Message = e.Message };
        }
        return runId;
    }

    public RunResult Run(Guid id) => _runs.TryGetValue(id, out var r) ? r : throw new ProblemException("No such run.", 404);

    string Apply(SeedAction action, SeedDataSet set, IEnumerable<EParams> pars)
    {
        // Every value is converted and checked before anything changes.
        var values = new Dictionary<string, object>();
        foreach (var p in pars)
        {
            var f = set.Fields.FirstOrDefault(x => x.SysName == (p.ParName ?? p.ValName));
            if (f != null) values[f.SysName] = ToTyped(p.Val, f);
        }
        if (values.Count == 0)
            throw new ProblemException($"None of the parameters names a field of {set.Name}.");
        foreach (var rule in action.Rules)
        {
            var v = values.GetValueOrDefault(rule.Column);
            var f = Field(set, rule.Column);
            if (v == null || !IsNumber(v) || Convert.ToDecimal(v, Inv) < rule.Min)
                throw new ProblemException($"{f.PubName} must be a number of at least {rule.Min.ToString(Inv)} (got '{Text(v) ?? "nothing"}').");
        }

        var key = set.Key;
        var keyVal = values.GetValueOrDefault(key);
        var row = keyVal == null ? null : set.Rows.FirstOrDefault(r => Compare(r.GetValueOrDefault(key), keyVal) == 0);
        switch (action.AType)
        {
            case enActionType.edit:
                if (row != null)
                {
                    foreach (var kv in values) row[kv.Key] = kv.Value;
                    return $"{set.Name}: row {Text(keyVal)} updated.";
                }
                row = NewRow(set, keyVal);
                foreach (var kv in values.Where(kv => kv.Key != key)) row[kv.Key] = kv.Value;
                return $"{set.Name}: row {Text(row[key])} added.";

            case enActionType.DataRepeater:
                if (row == null)
                    throw new ProblemException($"{set.Name}: no row {Text(keyVal) ?? "(no key given)"} to repeat.");
                var copy = NewRow(set, null);
                foreach (var f in set.Fields.Where(f => f.SysName != key))
                    copy[f.SysName] = values.TryGetValue(f.SysName, out var v) ? v : row.GetValueOrDefault(f.SysName);
                foreach (var d in action.Defaults)
                    copy[d.Key] = d.Value as string == "@now" ? Now() : ToTyped(d.Value, Field(set, d.Key));
                return $"{set.Name}: row {Text(keyVal)} repeated as row {Text(copy[key])}.";

            default: // Automatization
                List<Dictionary<string, object>> targets = row != null ? [row] : keyVal == null ? set.Rows : throw new ProblemException($"{set.Name}: no row {Text(keyVal)}.");
                foreach (var r in targets)
                    foreach (var kv in values.Where(kv => kv.Key != key))
                        r[kv.Key] = kv.Value;
                if (action.Compute is { } c)
                {
                    var src = Field(set, c.Source);
                    var limit = ToTyped(c.Value, src);
                    var target = Field(set, c.Target).SysName;
                    foreach (var r in targets)
                    {
                        var cmp = Compare(r.GetValueOrDefault(src.SysName), limit);
                        r[target] = c.Cond switch { ">" => cmp > 0, ">=" => cmp >= 0, "<" => cmp < 0, "<=" => cmp <= 0, "<>" => cmp != 0, _ => cmp == 0 };
                    }
                    var yes = targets.Count(r => r[target] is true);
                    return $"{set.Name}: {targets.Count} row(s) recalculated, {Field(set, c.Target).PubName} on {yes}, off {targets.Count - yes}.";
                }
                return $"{set.Name}: {targets.Count} row(s) updated.";
        }
    }

    /// <summary>The current local time to the minute, stored like the seed's times (no zone).</summary>
    static DateTime Now() => new(DateTime.Now.Ticks / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute, DateTimeKind.Unspecified);

    static Dictionary<string, object> NewRow(SeedDataSet set, object keyVal)
    {
        var row = set.Fields.ToDictionary(f => f.SysName, f => (object)null);
        row[set.Key] = keyVal ?? (set.Rows.Select(r => r.GetValueOrDefault(set.Key)).Where(IsNumber).Select(v => Convert.ToInt64(v, Inv)).DefaultIfEmpty(0).Max() + 1);
        set.Rows.Add(row);
        return row;
    }

    // ---------------- images, RSS ----------------

    public byte[] Png(Guid gid)
    {
        var img = Seed.Images.FirstOrDefault(i => i.Gid == gid) ?? throw new ProblemException("No such image.", 404);
        var c = img.Color.TrimStart('#');
        return SolidPng(Convert.ToByte(c[..2], 16), Convert.ToByte(c[2..4], 16), Convert.ToByte(c[4..6], 16), 16);
    }

    /// <summary>A valid PNG of one colour: signature, IHDR, zlib-compressed IDAT, IEND.</summary>
    static byte[] SolidPng(byte r, byte g, byte b, int size)
    {
        var raw = new MemoryStream();
        for (var y = 0; y < size; y++)
        {
            raw.WriteByte(0); // filter: none
            for (var x = 0; x < size; x++) { raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b); }
        }
        var idat = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionLevel.Optimal, true)) z.Write(raw.ToArray());

        var png = new MemoryStream();
        png.Write([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A]);
        var ihdr = new byte[13];
        BE(ihdr, 0, (uint)size); BE(ihdr, 4, (uint)size);
        ihdr[8] = 8; ihdr[9] = 2; // 8 bits, truecolour
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", idat.ToArray());
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BE(head, 0, (uint)data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        s.Write(head);
        s.Write(data);
        var crc = new byte[4];
        BE(crc, 0, Crc32([.. head[4..], .. data]));
        s.Write(crc);
    }

    static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    static uint Crc32(byte[] data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var d in data)
        {
            crc ^= d;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}
