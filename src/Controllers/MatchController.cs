/*
 * Serves the match pages: listing, detail, create, edit, delete and picking the players for a
 * match. Each action reads or writes through the single EverDBEntities context held in db, and
 * builds view data by matching team and player ids against lists loaded in full from the database.
 * Pages that change data check Session["Name"] for a logged-in user and Session["Role"] for
 * "Admin". Visitors with no session are sent to the Home index with a returnUrl pointing back to
 * the page. After a create or edit is saved, next_match_update recomputes Session["nextMatch"]
 * from the stored matches, so it must run after SaveChanges.
 */
using EvriMex.Models;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Mvc;

namespace EvriMex.Controllers
{
    public class MatchController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action and helper here and released
        /// in Dispose; entities found through it stay tracked until SaveChanges.
        /// </summary>
        private EverDBEntities db = new EverDBEntities();

        //2016/04/13 #description: to get all matches in list of model class
        public List<Match_Details> get_matches(int teamid = 0)
        {
            // Filled by one of the two branches below; the empty list only matters as the declared
            // type.
            List<Match> match = new List<Match>();

            // A teamid of 0 means no filter; any other value keeps only matches whose team_two is
            // that id, so a team stored as team_one is not matched here.
            if(teamid != 0)
            {
                match = (from m in db.Matches where m.team_two == teamid select m).ToList();
            }
            else
            {
                match = db.Matches.ToList();
            }

            List<Match_Details> matches = new List<Match_Details>();

            List<Team> teams = db.Teams.ToList();
            // Team names are resolved in memory against the full team list for each match, instead
            // of through a join.
            foreach (var m in match)
            {
                string team_one = "";
                string team_two = "";
                // Because of the else-if, when both sides share one team id only team_one gets the
                // name and team_two stays empty; an id with no team row also leaves an empty name.
                foreach (var t in teams)
                {
                    if (m.team_one == t.team_id)
                    {
                        team_one = t.name;
                    }
                    else if (m.team_two == t.team_id)
                    {
                        team_two = t.name;
                    }
                }

                // Stays 0.0 when the average below can't be computed or parsed, for example when
                // the match has no defender rows.
                double? rating = 0.0;
                try
                {
                    // The mean defender rating is rounded to two places by formatting and parsing
                    // back; ratings 7, 8 and 8 average 7.666…, format as "7.67" and parse to 7.67.
                    rating = double.Parse(string.Format("{0:0.00}", m.Match_Defender.Average(d => d.rating)));
                }
                catch (Exception) { }

                // The last argument is the number of players linked to the match.
                matches.Add(new Match_Details(team_one, team_two, m.team_one_score,
                       m.team_two_score, m.venue, m.duration, m.match_type, m.match_date, m.match_id,
                        m.match_description, rating, m.Players.Count));
            }

            //2016/04/20 #description: last played matches
            matches = matches.OrderByDescending(m => m.match_date).ToList();

            // Newest match_date first; matches with equal dates keep their database order, since
            // the sort is stable.
            return matches;
        }

        //
        // GET: /Match/
        public ActionResult Index()
        {
            // Only a logged-in user sees the list; the view model is an ExpandoObject whose
            // matches property holds every match, unfiltered.
            if (Session["Name"] != null)
            {
                dynamic mainPage = new ExpandoObject();

                mainPage.matches = get_matches();
                return View(mainPage);
            }

            // Builds the absolute address to come back to after login: scheme, authority (host and
            // port) and the application root from Url.Content("~").
            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            // When the authority and root don't contain "local", the address is cut back to scheme
            // and host, dropping the port and the application root; Request.RawUrl, with path and
            // query string, is then appended.
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        //
        // GET: /Match/Details/5
        public ActionResult Details(int id = 0)
        {
            // An id that is missing or 0 finds nothing and returns 404.
            Match match = db.Matches.Find(id);
            if (match == null)
            {
                return HttpNotFound();
            }

            dynamic mainPage = new ExpandoObject();

            var teams = db.Teams.ToList();

            string team_one = "";
            string team_two = "";
            foreach (var t in teams)
            {
                if (match.team_one == t.team_id)
                {
                    team_one = t.name;
                }
                else if (match.team_two == t.team_id)
                {
                    team_two = t.name;
                }
            }

            // Rating and player count are passed as 0.0 and 0 here rather than computed as in
            // get_matches.
            mainPage.match = new Match_Details(team_one, team_two, match.team_one_score,
               match.team_two_score, match.venue, match.duration, match.match_type, match.match_date, match.match_id,
                match.match_description, 0.0, 0);

            // All players are loaded once so each scorer's assist id can be turned into a name by
            // a linear scan.
            var players = db.Players.ToList();
            var scs = match.Match_Scorer.ToList();
            var scorers = new List<Match_Scorer_Details>();

            var ds = match.Match_Defender.ToList();
            var defenders = new List<Match_Defender_Details>();

            foreach (Match_Scorer scorer in scs)
            {
                //find the name of the assist
                string assist = "";
                // A null assist_player_id, or an id with no matching player, leaves the assist
                // name empty.
                if (scorer.assist_player_id != null)
                {
                    foreach (Player p in players)
                    {
                        if (p.player_id == scorer.assist_player_id)
                        {
                            assist = p.name;
                            break;
                        }
                    }
                }

                // The scorer's own name and position come through the Player navigation property,
                // not from the loaded list.
                scorers.Add(new Match_Scorer_Details(scorer.player_id, scorer.Player.name, scorer.score,
                    scorer.score_description, assist, scorer.Player.match_position));
            }

            foreach (Match_Defender defender in ds)
            {
                defenders.Add(new Match_Defender_Details(defender.player_id, defender.Player.name,
                    defender.rating, defender.rate_description, defender.Player.match_position));
            }

            mainPage.scorers = scorers;
            mainPage.defenders = defenders;

            return View(mainPage);
        }

        //
        // GET: /Match/Create
        public ActionResult Create()
        {
            //2016/04/14
            if (Session["Name"] != null)
            {
                // Logged-in users who are not admins are sent to the dashboard; the role is read
                // with ToString, so it has to be set whenever Name is.
                if (Session["Role"].ToString().Equals("Admin"))
                {
                    var teams = db.Teams.ToList();
                    var teamList = new List<SelectListItem>();
                    // Match types are a fixed list whose Text and Value are the same string, from
                    // "11 Side" down to "5 Side".
                    var matchType = new List<SelectListItem>()
                    { 
                    new SelectListItem { Text = "11 Side", Value = "11 Side"},
                     new SelectListItem { Text = "10 Side", Value = "10 Side"},
                     new SelectListItem { Text = "9 Side", Value = "9 Side"},
                      new SelectListItem { Text = "8 Side", Value = "8 Side"},
                      new SelectListItem { Text = "7 Side", Value = "7 Side"},
                      new SelectListItem { Text = "6 Side", Value = "6 Side"},
                      new SelectListItem { Text = "5 Side", Value = "5 Side"}
                    };

                    foreach (Team t in teams)
                    {
                        // The team whose name, in lower case, is "evrimex" is left out of the
                        // choices, because the POST action always sets team_one to that team
                        // itself.
                        if (t.name.ToLower() != "evrimex")
                        {
                            teamList.Add(new SelectListItem { Text = t.name, Value = t.team_id.ToString() });
                        }
                    }

                    ViewBag.teamList = teamList;

                    ViewBag.matchType = matchType;
                    return View();
                }

                // Reached only by logged-in non-admins.
                return RedirectToAction("Index", "Dashboard");
            }

            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        //
        // POST: /Match/Create
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(Match match)
        {
            if (Session["Name"] != null)
            {
                if (!Session["Role"].ToString().Equals("Admin"))
                    return RedirectToAction("Index", "Dashboard");
                var teams = db.Teams.ToList();
                try
                {
                    // team_one is always the team named "evrimex", matched without regard to case;
                    // if no such team exists, First throws and the catch block shows the form
                    // again.
                    match.team_one = teams.First(m => m.name.ToLower() == "evrimex").team_id;

                    // When only one score is entered, the missing one becomes 0, so entering 3 and
                    // leaving the other blank saves 3–0; when both are blank they stay null, which
                    // next_match_update reads as not yet played.
                    if (match.team_one_score != null && match.team_two_score == null)
                    {
                        match.team_two_score = 0;
                    }
                    else if (match.team_one_score == null && match.team_two_score != null)
                    {
                        match.team_one_score = 0;
                    }

                    db.Matches.Add(match);
                    // Any failure while saving also lands in the catch block, which rebuilds the
                    // dropdown data and shows the form again with the posted values.
                    db.SaveChanges();

                    //2016/04/20 update the next match
                    next_match_update();

                    return RedirectToAction("Index");
                }
                catch
                {
                    var teamList = new List<SelectListItem>();
                    var matchType = new List<SelectListItem>()
                    { 
                    new SelectListItem { Text = "11 Side", Value = "11 Side"},
                     new SelectListItem { Text = "10 Side", Value = "10 Side"},
                     new SelectListItem { Text = "9 Side", Value = "9 Side"},
                      new SelectListItem { Text = "8 Side", Value = "8 Side"},
                      new SelectListItem { Text = "7 Side", Value = "7 Side"},
                      new SelectListItem { Text = "6 Side", Value = "6 Side"},
                      new SelectListItem { Text = "5 Side", Value = "5 Side"}
                    };

                    foreach (Team t in teams)
                    {
                        if (t.name.ToLower() != "evrimex")
                        {
                            teamList.Add(new SelectListItem { Text = t.name, Value = t.team_id.ToString() });
                        }
                    }

                    ViewBag.teamList = teamList;

                    ViewBag.matchType = matchType;
                    return View(match);
                }
            }

            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        //2016/04/20 #description: to update the next match shown in the dashboard
        private void next_match_update()
        {
            // Reloads every match and all teams, so the choice reflects what has just been saved.
            var all_matches = db.Matches.ToList();
            var matches = new List<Match_Details>();

            var teams = db.Teams.ToList();

            foreach (Match match in all_matches)
            {
                string team_one = "";
                string team_two = "";
                foreach (var t in teams)
                {
                    if (match.team_one == t.team_id)
                    {
                        team_one = t.name;
                    }
                    else if (match.team_two == t.team_id)
                    {
                        team_two = t.name;
                    }
                }

                matches.Add(new Match_Details(team_one, team_two, match.team_one_score,
                    match.team_two_score, match.venue, match.duration, match.match_type, match.match_date,
                    match.match_id, match.match_description, 0.0, 0));
            }

            // A match counts as upcoming when both scores are null and its date is today or later;
            // comparing with DateTime.Now.Date keeps matches dated today.
            var upcoming = matches.Where(m => m.team_one_score == null && m.team_two_score == null && m.match_date >= DateTime.Now.Date);
            // The earliest upcoming match wins; with none, the session value is cleared so no
            // stale next match remains.
            var next_match = upcoming.OrderBy(m => m.match_date).Take(1).ToList();
            if (next_match.Count > 0)
            {
                Session["nextMatch"] = next_match[0];
            }
            else
            {
                Session["nextMatch"] = null;
            }
        }

        //
        // GET: /Match/Edit/5
        public ActionResult Edit(int id = 0)
        {
            //2016/04/14
            if (Session["Name"] != null)
            {
                if (Session["Role"].ToString().Equals("Admin"))
                {
                    Match match = db.Matches.Find(id);
                    if (match == null)
                    {
                        return HttpNotFound();
                    }

                    var teams = db.Teams.ToList();
                    var teamList = new List<SelectListItem>();

                    var matchType = new List<SelectListItem>()
                    { 
                    new SelectListItem { Text = "11 Side", Value = "11 Side"},
                     new SelectListItem { Text = "10 Side", Value = "10 Side"},
                     new SelectListItem { Text = "9 Side", Value = "9 Side"},
                      new SelectListItem { Text = "8 Side", Value = "8 Side"},
                      new SelectListItem { Text = "7 Side", Value = "7 Side"},
                      new SelectListItem { Text = "6 Side", Value = "6 Side"},
                      new SelectListItem { Text = "5 Side", Value = "5 Side"}
                    };

                    // Moves the stored match type to the top of the list, so the saved type is
                    // listed first when the form opens.
                    Swap(matchType, match.match_type.ToString());

                    foreach (Team t in teams)
                    {
                        if (t.name.ToLower() != "evrimex")
                        {
                            teamList.Add(new SelectListItem { Text = t.name, Value = t.team_id.ToString() });
                        }
                    }

                    ViewBag.teamList = teamList;

                    ViewBag.matchType = matchType;
                    return View(match);
                }

                return RedirectToAction("Index", "Dashboard");
            }
            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        //
        // POST: /Match/Edit/5
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Match match)
        {
            if (Session["Name"] != null)
            {
                if (!Session["Role"].ToString().Equals("Admin"))
                    return RedirectToAction("Index", "Dashboard");
                // When model validation fails, the dropdown data is rebuilt below and the form is
                // shown again with the posted values.
                if (ModelState.IsValid)
                {
                    // Changes are copied field by field onto the tracked entity found by match_id,
                    // rather than attaching the posted object.
                    var matches = db.Matches.Find(match.match_id);

                    //update
                    if (match.team_one_score != null && match.team_two_score == null)
                    {
                        match.team_two_score = 0;
                    }
                    else if (match.team_one_score == null && match.team_two_score != null)
                    {
                        match.team_one_score = 0;
                    }

                    matches.duration = match.duration;
                    matches.match_date = match.match_date;
                    matches.match_description = match.match_description;
                    matches.match_type = match.match_type;
                    matches.team_one = match.team_one;
                    matches.team_one_score = match.team_one_score;
                    matches.team_two = match.team_two;
                    matches.team_two_score = match.team_two_score;
                    matches.venue = match.venue;

                    db.SaveChanges();

                    //update the next match
                    next_match_update();

                    return RedirectToAction("Index");
                }

                var teams = db.Teams.ToList();
                var teamList = new List<SelectListItem>();

                var matchType = new List<SelectListItem>()
                    { 
                    new SelectListItem { Text = "11 Side", Value = "11 Side"},
                     new SelectListItem { Text = "10 Side", Value = "10 Side"},
                     new SelectListItem { Text = "9 Side", Value = "9 Side"},
                      new SelectListItem { Text = "8 Side", Value = "8 Side"},
                      new SelectListItem { Text = "7 Side", Value = "7 Side"},
                      new SelectListItem { Text = "6 Side", Value = "6 Side"},
                      new SelectListItem { Text = "5 Side", Value = "5 Side"}
                    };

                // Uses the posted match type, so the value the user picked comes first again.
                Swap(matchType, match.match_type.ToString());

                foreach (Team t in teams)
                {
                    if (t.name.ToLower() != "evrimex")
                    {
                        teamList.Add(new SelectListItem { Text = t.name, Value = t.team_id.ToString() });
                    }
                }

                ViewBag.teamList = teamList;

                ViewBag.matchType = matchType;

                return View(match);
            }

            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult DeleteConfirmed(int id)
        {
            //2016/04/14
            if (Session["Name"] != null)
            {
                if (Session["Role"].ToString().Equals("Admin"))
                {
                    Match match = db.Matches.Find(id);
                    if (match == null)
                    {
                        return HttpNotFound();
                    }

                    Player player = match.Players.FirstOrDefault();

                    match.Players.Remove(player);

                    //update all scorers for this match
                    match.Match_Scorer.ToList().ForEach(m =>
                    {
                        db.Match_Scorer.Remove(m);
                    });

                    //update all defenders for this match
                    match.Match_Defender.ToList().ForEach(m =>
                    {
                        db.Match_Defender.Remove(m);
                    });

                    db.Matches.Remove(match);

                    db.SaveChanges();

                    return RedirectToAction("Index");
                }
                return RedirectToAction("Index", "Dashboard");

            }
            var scriptName = Request.Url.Scheme
                + System.Uri.SchemeDelimiter + Request.Url.Authority
                + Url.Content("~");
            if (!scriptName.Contains("local"))
            {
                scriptName = Request.Url.Scheme + System.Uri.SchemeDelimiter + Request.Url.Host;
            }

            return RedirectToAction("Index", "Home", new { returnUrl = scriptName + Request.RawUrl });
        }

        /// <summary>
        /// Works on a copy of the list because entries are swapped during the loop; each item whose
        /// Text contains the given string is swapped into index 0.
        /// </summary>
        private static void Swap(List<SelectListItem> list, string item)
        {
            foreach (var listItem in list.ToList())
            {
                // This is a substring test, not equality, and when several items match, the last
                // one found ends up first. For "7 Side", items 0 and 4 swap, giving "7 Side" first
                // and "11 Side" in its old place.
                if (listItem.Text.Contains(item))
                {
                    var temp = listItem;
                    list[list.IndexOf(listItem)] = list[0];
                    list[0] = temp;
                }
            }
        }

        //2016/04/20 #description: to get the id of a player given its name
        private int?[] getPlayer_ids(string data)
        {
            int?[] player_ids = null;

            if (data != "")
            {
                //2016/02/17 #description: find all the players with n nth name following the actual name
                string[] names = data.Split(',');
                player_ids = new int?[names.Length];
                int j = 0;
                foreach (string name in names)
                {
                    //get the players id
                    try
                    {
                        player_ids[j++] = db.Players.First(m => m.name.Contains(name)).player_id;
                    }
                    catch { }
                }
            }

            return player_ids;
        }

        //2016/04/14 #description: to select new team ten players
        public ActionResult selectTeam(int match_id, string teamOne, string teamTwo)
        {
            //set teams name
            ViewBag.match_id = match_id;
            ViewBag.teamOne = teamOne;
            ViewBag.teamTwo = teamTwo;
            return View();
        }

        //2016/04/21 #description: get the selected team selected
        public ActionResult selectedTeam(string name, int match_id)
        {
            try
            {
                // Any exception in this action redirects back to player selection: a missing role,
                // no match with that id, or no player with exactly the given name.
                if (Session["Role"].ToString().Equals("Admin"))
                {
                    var match = db.Matches.Find(match_id);
                    // The name "clear" is a command rather than a player: it empties the match's
                    // player set and returns to the selection page.
                    if (name.Equals("clear"))
                    {
                        match.Players.Clear();
                        db.SaveChanges();
                        return RedirectToAction("selectTeam", "Match", new { match_id = match_id });
                    }

                    // Needs an exact name match; a successful add goes back to the match list
                    // rather than to the selection page.
                    match.Players.Add(db.Players.First(m => m.name == name));
                    db.SaveChanges();

                    return RedirectToAction("Index", "Match");
                }

                return RedirectToAction("Index", "Dashboard");
            }
            catch
            {
                return RedirectToAction("selectTeam", "Match", new { match_id = match_id });
            }
        }

        /// <summary>
        /// Disposes the shared context together with the controller.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
