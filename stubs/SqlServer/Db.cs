// Stand-in for SQL Server, for this project's tests and runs: the SQL side. Adapts the T-SQL that the
// project uses to SQLite, keeps stored procedures and scalar functions, and runs it all on one SQLite
// database file that every TDS connection opens with its own SQLite connection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

class Prm { public string N; public object V; public bool S, D; } // name, value, is a string, has a default

class Result { public string[] Names; public char[] Types; public List<object[]> Rows; public int Count; }

class Routine { public string Name, Body; public bool Func; public List<Prm> Params = new List<Prm>(); }

class Db : IDisposable
{
    const RegexOptions I = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    static readonly Regex CreateRx = new Regex(@"^(?:\s|--[^\n]*)*create\s+(proc(?:edure)?|function)\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?\s*(.*?)\s*(?:\breturns\s+\w+\s+)?\bas\s+(.*?)\s*$", I);
    static readonly Regex ParamRx = new Regex(@"@(\w+)\s+(\w+(?:\s*\([^)]*\))?)(?:\s*=\s*('(?:[^']|'')*'|[-+\w.]+))?", I);
    static readonly Dictionary<string, Routine> Routines = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
    static string connString;
    readonly SqliteConnection cn;
    bool inTran, began;

    public static void Init(int port, IEnumerable<string> files)
    {
        string path = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + port + ".db");
        foreach (var suffix in new[] { "", "-wal", "-shm", "-journal" }) File.Delete(path + suffix);
        connString = new SqliteConnectionStringBuilder { DataSource = path, DefaultTimeout = 20, Pooling = false }.ToString();
        using (var db = new Db())
        {
            db.Exec("PRAGMA journal_mode=WAL");
            foreach (var f in files)
                foreach (var batch in Regex.Split(File.ReadAllText(f), @"^\s*GO\s*;?\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                    if (batch.Trim() != "")
                        try { db.Batch(batch, new List<Prm>()); }
                        catch (Exception e) { throw new Exception(f + ": " + e.Message + "\n" + batch.Trim()); }
        }
    }

    public Db()
    {
        cn = new SqliteConnection(connString);
        cn.Open();
        lock (Routines) foreach (var r in Routines.Values) if (r.Func) AddFunction(r);
    }

    public void Dispose() => cn.Dispose(); // an open SQLite transaction is rolled back

    // Transactions start in SQLite at the first statement that writes, so that reads before it see
    // what others commit (as SQL Server's READ COMMITTED does) and writers queue on SQLite's lock.
    public void Begin() => inTran = true;
    public void Commit() => End("COMMIT");
    public void Rollback() => End("ROLLBACK");
    void End(string sql) { if (began) Exec(sql); began = inTran = false; }

    void Exec(string sql) { using (var c = new SqliteCommand(sql, cn)) c.ExecuteNonQuery(); }

    public List<Result> Batch(string sql, List<Prm> args)
    {
        var m = CreateRx.Match(sql);
        if (!m.Success) return Run(sql, args);
        var r = new Routine { Name = m.Groups[2].Value, Func = m.Groups[1].Value.ToLower() == "function", Body = m.Groups[4].Value };
        foreach (Match pm in ParamRx.Matches(m.Groups[3].Value))
        {
            string d = pm.Groups[3].Value;
            r.Params.Add(new Prm
            {
                N = pm.Groups[1].Value, S = pm.Groups[2].Value.ToLower().Contains("char"), D = pm.Groups[3].Success,
                V = d == "" || d.ToUpper() == "NULL" ? null : d[0] == '\'' ? d.Substring(1, d.Length - 2).Replace("''", "'") : long.TryParse(d, out long l) ? l : (object)double.Parse(d, System.Globalization.CultureInfo.InvariantCulture)
            });
        }
        // Only a body of the form BEGIN RETURN expression END becomes a single SELECT, whereas SQL
        // Server also allows functions with several statements.
        if (r.Func) r.Body = "SELECT " + Regex.Replace(r.Body, @"^begin\s+return\s*(.*?)\s*end\s*;?$", "$1", I);
        else r.Body = Regex.Replace(r.Body, @"^begin\s+(.*?)\s*end\s*;?$", "$1", I);
        // A CREATE for a name already known replaces the routine without complaint, whereas SQL
        // Server refuses a second CREATE of an existing object.
        lock (Routines) Routines[r.Name] = r;
        if (r.Func) AddFunction(r);
        return new List<Result>();
    }

    void AddFunction(Routine r) =>
        cn.CreateFunction(r.Name, (Func<object[], object>)(a => Run(r.Body, Bind(r, r.Params.Select((x, i) => new Prm { N = x.N, V = i < a.Length ? a[i] : null }).ToList()))[0].Rows[0][0]));

    // A stored procedure or sp_executesql, called by RPC.
    public List<Result> Call(string name, List<Prm> args)
    {
        name = Regex.Replace(name, @"^\[?dbo\]?\.|[\[\]]", "", I);
        // The second RPC argument, the parameter declaration list, is skipped unread, so its types
        // are never checked as SQL Server checks them.
        if (name.ToLower() == "sp_executesql") return Batch((string)args[0].V, args.Skip(2).ToList());
        Routine r;
        lock (Routines) Routines.TryGetValue(name, out r);
        if (r == null || r.Func) throw new Exception("Could not find stored procedure '" + name + "'.");
        return Run(r.Body, Bind(r, args));
    }

    static List<Prm> Bind(Routine r, List<Prm> args) => r.Params.Select(d =>
    {
        var a = args.FirstOrDefault(x => x.N.Equals(d.N, StringComparison.OrdinalIgnoreCase));
        if (a == null && !d.D) throw new Exception("Procedure or function '" + r.Name + "' expects parameter '@" + d.N + "', which was not supplied.");
        return new Prm { N = d.N, S = d.S, V = a == null ? d.V : a.V };
    }).ToList();

    List<Result> Run(string sql, List<Prm> args)
    {
        sql = Adapt(sql, args.Where(a => a.S || a.V is string).Select(a => a.N));
        if (inTran && !began && !Regex.IsMatch(sql, @"^\s*(select|with)\b", I)) { Exec("BEGIN IMMEDIATE"); began = true; }
        var results = new List<Result>();
        using (var c = new SqliteCommand(sql, cn))
        {
            foreach (var a in args)
                c.Parameters.AddWithValue("@" + a.N.ToLower(), a.V is DateTime t ? t.ToString("yyyy-MM-dd HH:mm:ss.fff") : a.V ?? DBNull.Value);
            using (var rd = c.ExecuteReader())
            {
                do
                {
                    int n = rd.FieldCount;
                    if (n == 0) continue;
                    var r = new Result { Names = new string[n], Types = new char[n], Rows = new List<object[]>() };
                    var decl = new string[n];
                    for (int i = 0; i < n; i++) { r.Names[i] = rd.GetName(i); decl[i] = rd.GetDataTypeName(i); }
                    while (rd.Read()) { var row = new object[n]; rd.GetValues(row); r.Rows.Add(row); }
                    for (int i = 0; i < n; i++) r.Types[i] = TypeOf(decl[i], r.Rows.Select(x => x[i]).Where(v => !(v is DBNull)).ToList());
                    results.Add(r);
                } while (rd.NextResult());
                if (rd.RecordsAffected >= 0 && !Regex.IsMatch(sql, @"^\s*(create|drop|alter)\b", I)) results.Add(new Result { Count = rd.RecordsAffected });
            }
        }
        return results;
    }

    // The SQL Server type of a result column: from the table column's declared type, else from the values.
    static char TypeOf(string decl, List<object> values)
    {
        string d = decl.ToLower();
        if (!new[] { "INTEGER", "REAL", "TEXT", "BLOB" }.Contains(decl))
        {
            if (d.Contains("bigint")) return 'l';
            if (d.Contains("int")) return 'i';
            if (d.Contains("bit")) return 'b';
            if (d.Contains("date") || d.Contains("time")) return 'd';
            if (d.Contains("bin") || d.Contains("image")) return 'x';
            if (d.Contains("char") || d.Contains("text")) return 's';
            if (Regex.IsMatch(d, "real|float|double|dec|num|money")) return 'f';
        }
        var v = values.FirstOrDefault();
        if (v is long) return values.All(x => x is long l && l == (int)l) ? 'i' : 'l';
        return v is double ? 'f' : v is byte[] ? 'x' : 's';
    }

    // T-SQL as the project writes it -> SQLite. String literals are masked first so that they stay as they are.
    static string Adapt(string sql, IEnumerable<string> stringParams)
    {
        var lits = new List<string>();
        sql = Regex.Replace(sql, @"'(?:[^']|'')*'|--[^\n]*|/\*.*?\*/", x =>
        {
            if (x.Value[0] != '\'') return " ";
            lits.Add(x.Value);
            return "\x01" + (lits.Count - 1) + "\x02";
        }, I);
        string str = @"(?:\x01\d+\x02" + string.Concat(stringParams.Select(n => "|@" + n + @"\b")) + ")";
        sql = Regex.Replace(sql, @"(?<=" + str + @"\s*)\+|\+(?=\s*" + str + ")", "||", I);
        // SET NOCOUNT is dropped, so row counts are still reported after SET NOCOUNT ON, unlike
        // SQL Server; SET DATEFORMAT and NOLOCK hints are dropped too, with no effect.
        sql = Regex.Replace(sql, @"\bset\s+(dateformat|nocount)\s+\w+\s*;?|\bwith\s*\(\s*nolock\s*\)|(\[dbo\]|\bdbo)\s*\.|\bN(?=\x01)", "", I);
        sql = Regex.Replace(sql, @"\[(\w+)\]", "$1");
        sql = Regex.Replace(sql, @"\binsert\s+(?!into\b)", "INSERT INTO ", I);
        // The seed and increment are ignored and keys start at 1 and step by 1, unlike SQL Server,
        // which honours IDENTITY(seed, increment).
        sql = Regex.Replace(sql, @"\bint\s+identity\s*\(\s*\d+\s*,\s*\d+\s*\)(\s+not\s+null)?(\s+primary\s+key)?", "INTEGER PRIMARY KEY AUTOINCREMENT", I);
        sql = Regex.Replace(sql, @"\(\s*max\s*\)", "", I);
        sql = Regex.Replace(sql, @"\bgetdate\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f','now','localtime')", I);
        sql = Regex.Replace(sql, @"@(\w+)", x => "@" + x.Groups[1].Value.ToLower());
        if (Regex.IsMatch(sql, @"^\s*create\s+table\b", I)) // SQL Server compares strings case-insensitively
            sql = Regex.Replace(sql, @"\b(n?var)?char\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", I);
        return Regex.Replace(sql, @"\x01(\d+)\x02", x => lits[int.Parse(x.Groups[1].Value)]);
    }
}
