using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvriMex.Tests;

/// <summary>
/// A fresh copy of the built site over a fresh database made from the schema, started by the
/// README's start command (run.sh) on a port of its own, and stopped with all it started.
/// </summary>
public sealed class Site : IDisposable
{
    public const int Port = 18080;
    public static readonly string Repo = FindRepo(AppContext.BaseDirectory);
    public readonly string Root, RunDir;
    readonly string dir = Path.Combine(Path.GetTempPath(), "evrimex-test-" + Guid.NewGuid().ToString("N"));
    readonly Process process;

    public Site()
    {
        Root = Path.Combine(dir, "site");
        RunDir = Path.Combine(dir, "run");
        Shell($"dotnet build '{Repo}/src/EvriMex.csproj' -nologo -v q && mkdir -p '{dir}' && cp -r '{Repo}/src' '{Root}'"
            + $" && rm -rf '{Root}/obj' '{Root}/App_Data/EverDB.sqlite' '{Root}'/data1/images/bg* '{Root}/App_Data/uploads.txt'");
        var start = new ProcessStartInfo("bash", new[] { Path.Combine(Repo, "run.sh") }) { RedirectStandardOutput = true, RedirectStandardError = true };
        start.Environment["PORT"] = Port.ToString();
        start.Environment["SITE_ROOT"] = Root;
        start.Environment["RUN_DIR"] = RunDir;
        process = Process.Start(start);
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        using var client = Browser();
        for (int i = 0; ; i++)
        {
            try
            {
                if (client.GetAsync("/Items").Result.StatusCode == HttpStatusCode.OK) break;
            }
            catch (AggregateException) when (i < 120) { }
            Thread.Sleep(1000);
        }
    }

    public void Dispose()
    {
        process.Kill(true);
        process.WaitForExit();
        Directory.Delete(dir, true);
    }

    static string FindRepo(string from) =>
        File.Exists(Path.Combine(from, "run.sh")) ? from : FindRepo(Path.GetDirectoryName(from.TrimEnd('/')));

    public static void Shell(string command)
    {
        using var p = Process.Start("bash", new[] { "-c", command });
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
    }

    /// <summary>A browser of its own: cookies kept, redirects followed.</summary>
    public HttpClient Browser() =>
        new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri($"http://localhost:{Port}") };

    /// <summary>Runs SQL on the site's database with $0, $1… as parameters; returns the first value.</summary>
    public object Sql(string sql, params object[] values)
    {
        using var db = new SqliteConnection("Data Source=" + Path.Combine(Root, "App_Data", "EverDB.sqlite"));
        db.Open();
        using var command = db.CreateCommand();
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("$" + i, values[i] ?? DBNull.Value);
        return command.ExecuteScalar();
    }

    public int AddPlayer(string name, string role = "Player", string position = null, string password = "secret1") =>
        Convert.ToInt32(Sql("INSERT INTO Players (name, username, password, role, match_position) VALUES ($0, $1, $2, $3, $4) RETURNING player_id",
            name, name.ToLowerInvariant(), Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(password))), role, position));

    public int AddTeam(string name) => Convert.ToInt32(Sql("INSERT INTO Teams (name) VALUES ($0) RETURNING team_id", name));

    public int AddMatch(int opponent, int? ours, int? theirs, DateTime date, string venue = "Home ground") =>
        Convert.ToInt32(Sql("INSERT INTO Matches (team_one, team_two, team_one_score, team_two_score, venue, match_type, match_date) "
            + "VALUES ((SELECT team_id FROM Teams WHERE name = 'EvriMex'), $0, $1, $2, $3, '11 Side', $4) RETURNING match_id", opponent, ours, theirs, venue, date));

    /// <summary>Opens the home page (unless the visitor was just sent there), then posts the login form on it.</summary>
    public static HttpResponseMessage SignIn(HttpClient browser, string username, string password, bool openHome = true)
    {
        if (openHome) browser.GetAsync("/").Result.EnsureSuccessStatusCode();
        return browser.PostAsync("/Account/Login", new FormUrlEncodedContent(new[]
        {
            KeyValuePair.Create("username", username), KeyValuePair.Create("password", password),
        })).Result;
    }

    /// <summary>Opens the page of a form, then posts the form with the page's anti-forgery token.</summary>
    public static HttpResponseMessage PostForm(HttpClient browser, string address, params (string, string)[] fields) =>
        PostForm(browser, address, address, fields);

    /// <summary>Posts to the address with the anti-forgery token of another page.</summary>
    public static HttpResponseMessage PostForm(HttpClient browser, string tokenPage, string address, params (string, string)[] fields)
    {
        var form = new List<KeyValuePair<string, string>> { KeyValuePair.Create("__RequestVerificationToken", Token(browser.GetStringAsync(tokenPage).Result)) };
        foreach (var (name, value) in fields) form.Add(KeyValuePair.Create(name, value));
        return browser.PostAsync(address, new FormUrlEncodedContent(form)).Result;
    }

    /// <summary>The anti-forgery token of the first form on the page.</summary>
    public static string Token(string page) =>
        System.Text.RegularExpressions.Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]*)\"").Groups[1].Value;

    /// <summary>A browser signed in as a new player with this role.</summary>
    public HttpClient Member(string name, string role = "Player")
    {
        AddPlayer(name, role);
        var browser = Browser();
        SignIn(browser, name.ToLowerInvariant(), "secret1").EnsureSuccessStatusCode();
        return browser;
    }
}

[CollectionDefinition("site")]
public class SiteCollection { }
