/*
 * Drives the match, squad, scorer-entry and defender-rating pages over HTTP and checks the outcome
 * directly in the SQLite tables through Site.Sql. Each test creates its own team, match and
 * players and looks rows up by its own match id or venue. Redirects are followed, so where a post
 * landed is read from the final request address. Forms are posted with an anti-forgery token
 * fetched by Site.PostForm.
 */
using System;
using System.Net;
using Xunit;

namespace EvriMex.Tests;

/// <summary>Matches, squads, scorer entries and defender ratings.</summary>
[Collection("site")]
public class MatchTests(Site site) : IClassFixture<Site>
{
    /// <summary>
    /// Lists the match form fields in a fixed order: team_two, match_type, team_one_score,
    /// team_two_score, venue, duration, match_date, match_description. Tests replace form[0] and
    /// form[5] by index, so this order must stay as it is.
    /// </summary>
    static (string, string)[] MatchForm(int opponent, string ours, string theirs, string venue, string date, string duration = "90") =>
        new[] { ("team_two", opponent.ToString()), ("match_type", "7 Side"), ("team_one_score", ours), ("team_two_score", theirs),
            ("venue", venue), ("duration", duration), ("match_date", date), ("match_description", "") };

    /// <summary>
    /// Counts one match's rows in a table. The cast is to long because SQLite returns COUNT as
    /// Int64, and a boxed Int64 unboxes only to long. The table name goes straight into the SQL
    /// text, so only fixed names are passed.
    /// </summary>
    long Count(string table, int match) => (long)site.Sql($"SELECT COUNT(*) FROM {table} WHERE match_id = $0", match);

    [Fact]
    public void CreateAndEditAreForAdminsAndTheFormOffersOpponentsAndTypes()
    {
        int wanderers = site.AddTeam("Wanderers"), match = site.AddMatch(wanderers, null, null, new DateTime(2030, 7, 1), "Kept ground");
        // An admin's form lists opponents but not the club itself, and offers the match types.
        string form = site.Member("Creator", "Admin").GetStringAsync("/Match/Create").Result;
        Assert.Contains(">Wanderers</option>", form);
        Assert.DoesNotContain(">EvriMex</option>", form);
        Assert.Contains(">11 Side</option>", form);
        Assert.Contains(">5 Side</option>", form);
        var player = site.Member("NotAdmin");
        Assert.Equal("/Dashboard", player.GetAsync("/Match/Create").Result.RequestMessage.RequestUri.AbsolutePath);
        // A player can't open the create form, so the anti-forgery token comes from the rating
        // page. MVC tokens belong to the visitor rather than to one form, so both posts pass token
        // validation and are then sent back to /Dashboard.
        string tokenPage = $"/Defender/Rating?match_id={match}";
        var playerForm = MatchForm(wanderers, "1", "", "Player's ground", "2030-07-02 12:00");
        Assert.Equal("/Dashboard", Site.PostForm(player, tokenPage, "/Match/Create", playerForm).RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal("/Dashboard", Site.PostForm(player, tokenPage, $"/Match/Edit/{match}", [.. playerForm, ("match_id", $"{match}"), ("team_one", "1")]).RequestMessage.RequestUri.AbsolutePath);
        // Neither post wrote a row. The doubled quote escapes the apostrophe in SQL.
        Assert.Equal(0L, site.Sql("SELECT COUNT(*) FROM Matches WHERE venue = 'Player''s ground'"));
    }

    [Fact]
    public void CreateWithOnlyTheClubsScoreSetsTheOtherToZeroAndListsItFirst()
    {
        int city = site.AddTeam("City");
        // An older match, dated 2020, shows that the new 2030 match is listed above it.
        site.AddMatch(city, 1, 1, new DateTime(2020, 1, 1), "Old ground");
        var admin = site.Member("Maker", "Admin");
        var list = Site.PostForm(admin, "/Match/Create", MatchForm(city, "2", "", "New ground", "2030-05-01 18:00"));
        Assert.Equal("/Match", list.RequestMessage.RequestUri.AbsolutePath);
        // The empty opponent score was saved as 0, and team_one was set to the club's own team.
        Assert.Equal(0L, site.Sql("SELECT team_two_score FROM Matches WHERE venue = 'New ground'"));
        Assert.Equal(site.Sql("SELECT team_id FROM Teams WHERE name = 'EvriMex'"), site.Sql("SELECT team_one FROM Matches WHERE venue = 'New ground'"));
        string page = list.Content.ReadAsStringAsync().Result;
        Assert.True(page.IndexOf("New ground") < page.IndexOf("Old ground"));
        Assert.Contains("<td>2 - 0</td>", page);

        // An empty match date brings back the create form with the required-field message and
        // saves nothing.
        var again = Site.PostForm(admin, "/Match/Create", MatchForm(city, "1", "", "No date", ""));
        Assert.Equal("/Match/Create", again.RequestMessage.RequestUri.AbsolutePath);
        Assert.Contains("The Match Date field is required.", again.Content.ReadAsStringAsync().Result);
        Assert.Equal(0L, site.Sql("SELECT COUNT(*) FROM Matches WHERE venue = 'No date'"));
    }

    [Fact]
    public void EditSavesTheRulesOrShowsTheFormAgain()
    {
        int match = site.AddMatch(site.AddTeam("Athletic"), null, null, new DateTime(2030, 1, 1));
        var admin = site.Member("Editor", "Admin");
        var form = MatchForm(0, "", "4", "Edited ground", "2030-01-02 12:00");
        // MatchForm was given 0, so the opponent is replaced with the match's stored team_two.
        form[0] = ("team_two", site.Sql("SELECT team_two FROM Matches WHERE match_id = $0", match).ToString());
        var saved = Site.PostForm(admin, $"/Match/Edit/{match}", [.. form, ("match_id", match.ToString()), ("team_one", "1")]);
        Assert.Equal("/Match", saved.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal("Edited ground", site.Sql("SELECT venue FROM Matches WHERE match_id = $0", match));
        // On edit, the empty club score is also saved as 0. The posted duration is 90.
        Assert.Equal(0L, site.Sql("SELECT team_one_score FROM Matches WHERE match_id = $0", match));
        // Duration 5 is below the allowed 10 to 120 minutes. The form comes back, and the stored
        // duration stays 90 from the save above.
        form[5] = ("duration", "5");
        var invalid = Site.PostForm(admin, $"/Match/Edit/{match}", [.. form, ("match_id", match.ToString()), ("team_one", "1")]);
        Assert.Contains("Match duration must be between 10 to 120 minues.", invalid.Content.ReadAsStringAsync().Result);
        Assert.Equal(90L, site.Sql("SELECT duration FROM Matches WHERE match_id = $0", match));
    }

    [Fact]
    public void SquadGetsPlayersByNameAndClearEmptiesIt()
    {
        int match = site.AddMatch(site.AddTeam("Town"), null, null, new DateTime(2030, 2, 1));
        site.AddPlayer("Squaddie");
        var admin = site.Member("Picker", "Admin");
        // A known player name adds one squad row and returns to the match list.
        Assert.Equal("/Match", admin.GetAsync($"/Match/selectedTeam?name=Squaddie&match_id={match}").Result.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal(1L, Count("Match_Player", match));
        // An unknown name shows the selection page again for the same match, with match_id in a
        // hidden field.
        var unknown = admin.GetAsync($"/Match/selectedTeam?name=Nobody&match_id={match}").Result;
        Assert.Equal($"?match_id={match}", unknown.RequestMessage.RequestUri.Query);
        Assert.Contains($"name=\"match_id\" value=\"{match}\"", unknown.Content.ReadAsStringAsync().Result);
        // The name clear empties the squad and lands on the selection page.
        Assert.Equal("/Match/selectTeam", admin.GetAsync($"/Match/selectedTeam?name=clear&match_id={match}").Result.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal(0L, Count("Match_Player", match));
    }

    [Fact]
    public void ScorersMergePerScorerAndAssistAndKeepersGetACleanSheet()
    {
        // The club scored 3 and conceded 0, so the keeper is expected to get a clean-sheet row.
        int match = site.AddMatch(site.AddTeam("Rangers"), 3, 0, new DateTime(2030, 3, 1));
        int scorer = site.AddPlayer("Goalgetter", position: "Striker"), helper = site.AddPlayer("Helper"), keeper = site.AddPlayer("Safehands", position: "Goal Keeper");
        foreach (int p in new[] { scorer, helper, keeper }) site.Sql("INSERT INTO Match_Player (match_id, player_id) VALUES ($0, $1)", match, p);
        var member = site.Member("Recorder");
        string form = member.GetStringAsync($"/Score/Create?match_id={match}").Result;
        // Split returns one more piece than there are separators, hence the minus one. Six
        // player_id fields fit the three posted rows of scorer and assist.
        Assert.Equal(6, form.Split("name=\"player_id\"").Length - 1);
        (string, string)[] goals = [("player_id", $"{scorer}"), ("player_id", $"{helper}"), ("score_description", "header, far post"),
            ("player_id", $"{scorer}"), ("player_id", $"{helper}"), ("score_description", "volley"),
            ("player_id", $"{scorer}"), ("player_id", ""), ("score_description", "solo")];
        // The form is posted twice. The second post replaces the first, so the rows and scores
        // below are those of one post, not doubled.
        for (int post = 0; post < 2; post++)
            Assert.Equal("/Match", Site.PostForm(member, $"/Score/Create?match_id={match}", goals).RequestMessage.RequestUri.AbsolutePath);
        // Goals 1 and 2 share a scorer and an assist, so they merge into one row with score 2.
        // Goal 3 has no assist and stays apart with score 1. The keeper's row has score 0, which
        // makes three rows.
        Assert.Equal(3L, Count("Match_Scorer", match));
        Assert.Equal(2L, site.Sql("SELECT score FROM Match_Scorer WHERE match_id = $0 AND player_id = $1 AND assist_player_id = $2", match, scorer, helper));
        Assert.Equal(1L, site.Sql("SELECT score FROM Match_Scorer WHERE match_id = $0 AND player_id = $1 AND assist_player_id IS NULL", match, scorer));
        Assert.Equal("Clean Sheet :-)", site.Sql("SELECT score_description FROM Match_Scorer WHERE match_id = $0 AND player_id = $1 AND score = 0", match, keeper));

        // A row without a scorer is refused: the form is shown again and no row is added.
        var empty = Site.PostForm(member, $"/Score/Create?match_id={match}", ("player_id", ""), ("player_id", $"{helper}"), ("score_description", "x"));
        Assert.Equal($"/Score/Create", empty.RequestMessage.RequestUri.AbsolutePath);
        Assert.Equal(3L, Count("Match_Scorer", match));

        string details = member.GetStringAsync($"/Match/Details/{match}").Result;
        // The merged row keeps the description of its first goal, not "volley".
        Assert.Contains("<td>Goalgetter</td><td>Striker</td><td>2</td><td>Helper</td><td>header, far post</td>", details);
        Assert.Equal(HttpStatusCode.NotFound, member.GetAsync("/Match/Details/9999").Result.StatusCode);
    }

    [Fact]
    public void ScorerEntriesAreListedShownEditedAndDeleted()
    {
        int match = site.AddMatch(site.AddTeam("Albion"), 1, 2, new DateTime(2030, 4, 1), "Albion Park");
        int player = site.AddPlayer("Finisher");
        // RETURNING gives the new row's Id, which opens the details, edit and delete pages.
        int entry = Convert.ToInt32(site.Sql("INSERT INTO Match_Scorer (player_id, match_id, score, score_description) VALUES ($0, $1, 1, 'tap-in') RETURNING Id", player, match));
        var member = site.Member("Clerk");
        Assert.Contains("<td>tap-in</td>", member.GetStringAsync("/Score").Result);
        Assert.Contains("<td>Finisher</td>", member.GetStringAsync($"/Score/Details/{entry}").Result);
        Assert.Equal(HttpStatusCode.NotFound, member.GetAsync("/Score/Details/9999").Result.StatusCode);

        (string, string)[] fields = [("Id", $"{entry}"), ("match_id", $"{match}"), ("player_id", $"{player}"), ("score", "2"), ("score_description", "brace"), ("assist_player_id", $"{player}")];
        Assert.Equal("/Score", Site.PostForm(member, $"/Score/Edit/{entry}", fields).RequestMessage.RequestUri.AbsolutePath);
        // The || joins three columns into one value, so a single Sql call checks all of them.
        Assert.Equal("2|brace|" + player, site.Sql("SELECT score || '|' || score_description || '|' || assist_player_id FROM Match_Scorer WHERE Id = $0", entry));
        fields[3] = ("score", "many");
        // A score that is not a number fails model binding, and the message comes back
        // HTML-encoded.
        Assert.Contains("The value &#39;many&#39; is not valid for score.", Site.PostForm(member, $"/Score/Edit/{entry}", fields).Content.ReadAsStringAsync().Result);

        Assert.Contains("Delete this scorer entry?", member.GetStringAsync($"/Score/Delete/{entry}").Result);
        // The delete post takes its token from the confirmation page itself.
        Site.PostForm(member, $"/Score/Delete/{entry}").EnsureSuccessStatusCode();
        Assert.Equal(0L, Count("Match_Scorer", match));
    }

    [Fact]
    public void RatingsNeedWholeRowsKeepAPlayersFirstRowAndReplaceTheOldOnes()
    {
        int match = site.AddMatch(site.AddTeam("Borough"), 0, 1, new DateTime(2030, 5, 1), "Borough Lane");
        int back = site.AddPlayer("Fullback", position: "Defender"), centre = site.AddPlayer("Centreback", position: "Defender");
        foreach (int p in new[] { back, centre }) site.Sql("INSERT INTO Match_Player (match_id, player_id) VALUES ($0, $1)", match, p);
        // This existing rating of the centre back is one the later accepted post must remove.
        site.Sql("INSERT INTO Match_Defender (player_id, match_id, rating, rate_description) VALUES ($0, $1, 1, 'old')", centre, match);
        var member = site.Member("Rater");
        string address = $"/Defender/Rating?match_id={match}";
        // The first row has no rating, so the whole post is refused and the old rating is left as
        // it was.
        var partial = Site.PostForm(member, address, ("player_id", $"{back}"), ("rating", ""), ("rate_description", "calm"), ("player_id", $"{centre}"), ("rating", "6"), ("rate_description", "ok"));
        Assert.Contains("Rating and description of player is required.", partial.Content.ReadAsStringAsync().Result);
        Assert.Equal("old", site.Sql("SELECT rate_description FROM Match_Defender WHERE match_id = $0", match));

        // Both rows name the full back. Only the first, with rating 8, is kept, and the centre
        // back's old rating is gone, leaving one row.
        Site.PostForm(member, address, ("player_id", $"{back}"), ("rating", "8"), ("rate_description", "calm, strong"), ("player_id", $"{back}"), ("rating", "2"), ("rate_description", "again"));
        Assert.Equal(1L, Count("Match_Defender", match));
        Assert.Equal(8L, site.Sql("SELECT rating FROM Match_Defender WHERE match_id = $0 AND player_id = $1", match, back));
        Assert.Contains("<td>Fullback</td>", member.GetStringAsync("/Defender").Result);
        Assert.Contains("<td>Fullback</td><td>Defender</td><td>8</td><td>calm, strong</td>", member.GetStringAsync($"/Match/Details/{match}").Result);
    }

    [Fact]
    public void DeleteRemovesTheMatchWithItsEntriesRatingsAndSquad()
    {
        int match = site.AddMatch(site.AddTeam("County"), 2, 0, new DateTime(2030, 6, 1));
        int one = site.AddPlayer("Linked"), two = site.AddPlayer("Also Linked");
        foreach (int p in new[] { one, two }) site.Sql("INSERT INTO Match_Player (match_id, player_id) VALUES ($0, $1)", match, p);
        site.Sql("INSERT INTO Match_Scorer (player_id, match_id, score) VALUES ($0, $1, 2)", one, match);
        site.Sql("INSERT INTO Match_Defender (player_id, match_id, rating) VALUES ($0, $1, 5)", two, match);
        var admin = site.Member("Remover", "Admin");
        // A GET to the delete action gets a 404 and deletes nothing. Only the posted form below
        // removes the match.
        Assert.Equal(HttpStatusCode.NotFound, admin.GetAsync($"/Match/DeleteConfirmed/{match}").Result.StatusCode);
        Assert.Equal(1L, Count("Matches", match));
        Assert.Equal("/Match", Site.PostForm(admin, "/Match", $"/Match/DeleteConfirmed/{match}").RequestMessage.RequestUri.AbsolutePath);
        // The match row is gone, along with every scorer entry, rating and squad row that points
        // to it.
        foreach (var table in new[] { "Matches", "Match_Scorer", "Match_Defender", "Match_Player" })
            Assert.Equal(0L, Count(table, match));
    }
}
