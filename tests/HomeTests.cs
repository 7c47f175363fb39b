/*
 * Checks the public side of the running site: home page content, the player name list, the API
 * answers, error handling, the /signalr route and the contact mail path. Most tests need no login.
 * The contact test signs a member in because the mail carries the sender's player id, role and
 * name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace EvriMex.Tests;

/// <summary>Start, home page, contact e-mail, error pages, player names, API template and SignalR.</summary>
[Collection("site")]
public class HomeTests(Site site) : IClassFixture<Site>
{
    [Fact]
    public void HomePageShowsPlayedAndNextMatchesAndCounts()
    {
        int rovers = site.AddTeam("Rovers");
        // Adds one scored match last week and two future ones. The page must name Rovers Park, the
        // venue of the nearer match at 7 days, and count only the past match as played.
        site.AddMatch(rovers, 3, 1, DateTime.Today.AddDays(-7));
        site.AddMatch(rovers, null, null, DateTime.Today.AddDays(30), "Far Park");
        site.AddMatch(rovers, null, null, DateTime.Today.AddDays(7), "Rovers Park");
        string page = site.Browser().GetStringAsync("/").Result;
        Assert.Contains("<td>EvriMex</td>", page);
        Assert.Contains("<td>3 - 1</td>", page);
        Assert.Contains("<td>Rovers</td>", page);
        Assert.Contains("EvriMex vs Rovers", page);
        Assert.Contains("at Rovers Park", page);
        Assert.Contains("Played matches: 1", page);
        // A signed-out visitor sees the login form on the home page.
        Assert.Contains("name=\"password\"", page);
    }

    [Fact]
    public void PlayersListsEveryName()
    {
        site.AddPlayer("Ana");
        site.AddPlayer("Bo");
        string names = site.Browser().GetStringAsync("/Players").Result;
        Assert.Contains("\"Ana\"", names);
        Assert.Contains("\"Bo\"", names);
    }

    [Fact]
    public void ApiTemplateAnswersAsWritten()
    {
        var browser = site.Browser();
        // This is the same path the Site constructor polls to learn that the site is up.
        Assert.Equal("[\"value1\",\"value2\"]", browser.GetStringAsync("/Items").Result);
        Assert.Equal("\"value\"", browser.GetStringAsync("/api/API/5").Result);
        var body = new System.Net.Http.StringContent("\"x\"", System.Text.Encoding.UTF8, "application/json");
        Assert.Equal(HttpStatusCode.NoContent, browser.PostAsync("/api/API", body).Result.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, browser.PutAsync("/api/API/5", body).Result.StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, browser.DeleteAsync("/api/API/5").Result.StatusCode);
    }

    [Fact]
    public void ErrorPages()
    {
        var browser = site.Browser();
        Assert.Contains("an error occurred", browser.GetStringAsync("/Error").Result);
        // A path that matches no controller gets a 404 page rather than an exception.
        var unknown = browser.GetAsync("/NoSuchPage/AtAll").Result;
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
        Assert.Contains("does not exist", unknown.Content.ReadAsStringAsync().Result);
        // An action that throws (no match id to bind) is caught by the global HandleError filter.
        var thrown = browser.GetAsync("/Match/selectTeam").Result;
        Assert.Equal(HttpStatusCode.InternalServerError, thrown.StatusCode);
        Assert.Contains("an error occurred", thrown.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void SignalRPathIsMappedAtLaunch()
    {
        var answer = site.Browser().GetAsync("/signalr").Result;
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Contains("SignalR stand-in", answer.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void ContactMessageLandsInTheMailboxAndIsFalseWithoutTheMailServer()
    {
        string log = Path.Combine(site.RunDir, "smtp.log");
        // Waits up to 60 × 500 ms, which is 30 seconds, for smtp.log to show the mail server's
        // start line before sending.
        for (int i = 0; i < 60 && !(File.Exists(log) && File.ReadAllText(log).Contains("SMTP stand-in on")); i++) Thread.Sleep(500);
        var member = site.Member("Writer");
        var id = site.Sql("SELECT player_id FROM Players WHERE name = 'Writer'");
        const string address = "/Home/SendEmail?name=Ann&sub=Kit%20order&body=Two%20shirts%20please";
        Assert.Equal("true", member.GetStringAsync(address).Result);
        // Single needs exactly one file in mailbox/new: the message just sent.
        string mail = File.ReadAllText(Directory.GetFiles(Path.Combine(site.RunDir, "mailbox", "new")).Single());
        foreach (var part in new[] { "Subject: Kit order", "I am Ann", "Two shirts please", $"Player Id: {id}", "Role: Player", "Name: Writer" })
            Assert.Contains(part, mail);
        // Stops the mail server through the process id it wrote to smtp.pid, then waits so that
        // the next send finds no server.
        using (var standIn = Process.GetProcessById(int.Parse(File.ReadAllText(Path.Combine(site.RunDir, "smtp.pid")))))
        {
            standIn.Kill();
            standIn.WaitForExit();
        }
        // With no server to take the message, the same request answers false.
        Assert.Equal("false", member.GetStringAsync(address).Result);
    }
}
