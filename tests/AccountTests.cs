/*
 * Checks login, log off, the return to a members page after login, and the ticket renewal endpoint
 * against the running site. Each test uses its own Browser so that cookies stay apart between
 * users. Redirects are followed, so each test reads where a request finally landed from
 * RequestMessage.
 */
using System;
using System.Net;
using Xunit;

namespace EvriMex.Tests;

/// <summary>Log in, log off, the return address and the ticket renewal.</summary>
[Collection("site")]
public class AccountTests(Site site) : IClassFixture<Site>
{
    [Fact]
    public void FirstLoginMakesJordanThenLogOffAndLogInAgain()
    {
        // Empties Players so the first login below meets an empty table. An unknown name and
        // password must still fail and land on ?returnUrl=failed.
        site.Sql("DELETE FROM Players");
        Assert.Equal("?returnUrl=failed", Site.SignIn(site.Browser(), "mallory", "guess").RequestMessage.RequestUri.Query);
        // Cleared again so that jordan's login is the first one on an empty table.
        site.Sql("DELETE FROM Players");
        var browser = site.Browser();
        var first = Site.SignIn(browser, "jordan", "CHANGE_ME");
        Assert.Equal("/Dashboard", first.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("Dashboard of Jordan", first.Content.ReadAsStringAsync().Result);
        // That first login stores jordan as an Admin and keeps the password in a different form
        // from the one typed.
        Assert.Equal("Admin", site.Sql("SELECT role FROM Players WHERE username = 'jordan'"));
        Assert.NotEqual("CHANGE_ME", site.Sql("SELECT password FROM Players WHERE username = 'jordan'"));

        var home = browser.GetAsync("/Account/LogOff").Result;
        Assert.Equal("/", home.RequestMessage.RequestUri.AbsolutePath);
        Assert.DoesNotContain("Signed in as", home.Content.ReadAsStringAsync().Result);
        Assert.NotNull(site.Sql("SELECT last_logout_date FROM Players WHERE username = 'jordan'"));
        // Once signed out, the dashboard redirects to the home page.
        Assert.Equal("/", browser.GetAsync("/Dashboard").Result.RequestMessage.RequestUri.AbsolutePath);

        Assert.Equal("/Dashboard", Site.SignIn(browser, "jordan", "CHANGE_ME").RequestMessage.RequestUri.AbsolutePath);
        // Logging in again reuses jordan's row instead of adding another one.
        Assert.Equal(1L, site.Sql("SELECT COUNT(*) FROM Players"));
        var failed = Site.SignIn(site.Browser(), "jordan", "wrong");
        Assert.Equal("?returnUrl=failed", failed.RequestMessage.RequestUri.Query);
        Assert.Contains("Login failed", failed.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void MembersPageAskedForWhileSignedOutComesBackAfterLogin()
    {
        site.AddPlayer("Returner");
        var browser = site.Browser();
        var home = browser.GetAsync("/Chat").Result;
        Assert.Equal("/", home.RequestMessage.RequestUri.AbsolutePath);
        // openHome is false because the redirect has already put this browser on the home page.
        var back = Site.SignIn(browser, "returner", "secret1", openHome: false);
        Assert.EndsWith("/Chat", back.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("<h2>Chat</h2>", back.Content.ReadAsStringAsync().Result);
    }

    [Fact]
    public void RenewCurrentUserWithoutTicketDoesNothing()
    {
        var answer = site.Browser().GetAsync("/Account/RenewCurrentUser").Result;
        Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
        Assert.Equal("", answer.Content.ReadAsStringAsync().Result);
    }
}
