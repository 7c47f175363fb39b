/*
 * Checks the members' pages: dashboard statistics and news, the chat view built from
 * App_Data/chat.txt, background picture uploads, and the about and analytics pages. Data goes
 * straight into the database or files, then the page HTML is searched for exact table cells.
 */
using System;
using System.IO;
using System.Net.Http;
using Xunit;

namespace EvriMex.Tests;

/// <summary>Dashboard, chat, background pictures, about and analytics.</summary>
[Collection("site")]
public class MembersTests(Site site) : IClassFixture<Site>
{
    [Fact]
    public void DashboardAddsUpGoalsStandingInSeveralRowsOfOneMatch()
    {
        int striker = site.AddPlayer("Striker"), winger = site.AddPlayer("Winger");
        int match = site.AddMatch(site.AddTeam("United"), 4, 0, new DateTime(2026, 3, 1, 15, 0, 0));
        site.Sql("INSERT INTO Match_Player (match_id, player_id) VALUES ($0, $1)", match, striker);
        // Striker scores in two rows of one match (2 with winger's assist, 1 alone) and assists
        // winger's 2. That gives 3 goals, 3 goals per match (3/1), one hat-trick because both rows
        // add up to 3, 2 assists and 1 solo goal.
        site.Sql("INSERT INTO Match_Scorer (player_id, match_id, score, assist_player_id) VALUES ($0, $1, 2, $2), ($0, $1, 1, NULL), ($2, $1, 2, $0)",
            striker, match, winger);
        site.Sql("INSERT INTO Match_Defender (player_id, match_id, rating) VALUES ($0, $1, 7)", striker, match);
        // Only the headline with status 1 is expected on the dashboard; the one with status 0 must
        // not show.
        site.Sql("INSERT INTO News (itemid, headline, last_modified_datetime, status) VALUES (1, 'Cup final on Sunday', $0, 1), (2, 'Old news', $0, 0)", DateTime.Now);
        var browser = site.Browser();
        Site.SignIn(browser, "striker", "secret1");
        string page = browser.GetStringAsync("/Dashboard").Result;
        foreach (var row in new[] { ("Matches played", "1"), ("Goals", "3"), ("Goals per match", "3"), ("Hat-tricks", "1"),
            ("Highest score in a match", "3"), ("Assists", "2"), ("Solo goals", "1"), ("Average rating", "7") })
            Assert.Contains($"<td>{row.Item1}</td><td>{row.Item2}</td>", page);
        // The 15:00 kick-off is listed under its date alone, 2026-03-01.
        Assert.Contains("<tr><td>2026-03-01</td><td>1</td></tr>", page);
        Assert.Contains("<tr><td>Striker</td><td>3</td></tr>", page);
        Assert.Contains("Cup final on Sunday", page);
        Assert.DoesNotContain("Old news", page);
    }

    [Fact]
    public void ChatShowsTheFileOrItsError()
    {
        var browser = site.Member("Chatter");
        File.WriteAllText(Path.Combine(site.Root, "App_Data", "chat.txt"), "Ana;Hello all;ana.jpg;10:00;all\r\nBo;Hi Ana;bo.jpg;10:01;Ana\r\n");
        string page = browser.GetStringAsync("/Chat").Result;
        Assert.Contains("<td>Ana</td>", page);
        Assert.Contains("<td>Hello all</td>", page);
        Assert.Contains("<td>Hi Ana</td>", page);
        // A line with no ';' can't be split into fields. The page still answers successfully and
        // shows the resulting exception message.
        File.WriteAllText(Path.Combine(site.Root, "App_Data", "chat.txt"), "no separators here\r\n");
        Assert.Contains("<p><b>Index was outside the bounds of the array.</b></p>", browser.GetStringAsync("/Chat").Result);
    }

    [Fact]
    public void AdminUploadsAnImageAndNonImagesAreIgnored()
    {
        var admin = site.Member("Uploader", "Admin");
        var token = Site.Token(admin.GetStringAsync("/Home/uploads").Result);
        // bg1 carries a real JPEG copied from e30.jpg. bg2 carries plain text, which must not be
        // saved.
        var post = new MultipartFormDataContent
        {
            { new StringContent(token), "__RequestVerificationToken" },
            { new ByteArrayContent(File.ReadAllBytes(Path.Combine(site.Root, "data1", "images", "e30.jpg"))), "bg1", "new.jpg" },
            { new StringContent("not a picture"), "bg2", "notes.txt" },
        };
        var request = new HttpRequestMessage(HttpMethod.Post, "/Home/uploads") { Content = post };
        request.Headers.Referrer = new Uri(admin.BaseAddress, "/Home/uploads");
        admin.SendAsync(request).Result.EnsureSuccessStatusCode();
        string home = site.Browser().GetStringAsync("/").Result;
        // The picture is stored as bg1.jpg, named after the form field rather than new.jpg, and
        // the page still refers to e18.jpg.
        Assert.Contains("/data1/images/bg1.jpg\"", home);
        Assert.Contains("/data1/images/e18.jpg\"", home);
        Assert.Equal("image/jpeg", site.Browser().GetAsync("/data1/images/bg1.jpg").Result.Content.Headers.ContentType.MediaType);
        Assert.False(File.Exists(Path.Combine(site.Root, "data1", "images", "bg2.txt")));

        var player = site.Member("Plain");
        // A player without the Admin role is sent to the dashboard instead of the upload page.
        Assert.Equal("/Dashboard", player.GetAsync("/Home/uploads").Result.RequestMessage.RequestUri.AbsolutePath);
    }

    /// <summary>
    /// Signed-out visitors can open both pages.
    /// </summary>
    [Theory]
    [InlineData("/Home/about", "About EvriMex")]
    [InlineData("/Dashboard/analytics", "<h2>Analytics</h2>")]
    public void PageOpens(string address, string heading) =>
        Assert.Contains(heading, site.Browser().GetStringAsync(address).Result);
}
