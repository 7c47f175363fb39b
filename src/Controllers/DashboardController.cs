/*
 * Builds a logged-in player's dashboard. It takes the player id from session and works out the
 * player's scoring, assist and defender-rating figures, plus site-wide chart series of matches per
 * day and goals per player. Everything goes to the view through ViewBag. Any exception in that
 * work sends the user to Home's Index, and a missing session name redirects there with a returnurl
 * pointing back to this request.
 */
using EvriMex.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Objects;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace EvriMex.Controllers
{
    public class DashboardController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every query in Index.
        /// </summary>
        EverDBEntities db = new EverDBEntities();

        // GET: /Dashboard/
        public ActionResult Index()
        {
            if (Session["Name"] != null)
            {
                try
                {
                    // A missing or non-numeric Id throws here, and a null player from Find fails
                    // on the next access; both land in the catch and redirect.
                    int id = int.Parse(Session["Id"].ToString());
                    var player = db.Players.Find(id);
                    int goals = 0, scored_matches = 0, played_matches = 0, hat_tricks = 0, highest_score = 0;
                    double avg_goals = 0;
                    int solo_goals = 0;
                    var scorer_matches = player.Match_Scorer.ToList();
                    // Distinct match ids, so several scorer rows in one match count as a single
                    // scored match.
                    scored_matches = scorer_matches.Select(m => m.match_id).Distinct().Count();
                    played_matches = player.Matches.Select(m => m.match_id).Distinct().Count();
                    foreach(var m in scorer_matches)
                    {
                        goals += m.score;
                        // A row with no assisting player counts all its goals as solo.
                        if (m.assist_player_id == null)
                        {
                            solo_goals += m.score;
                        }
                    }
                    int assist = 0;
                    // Assists are counted across every scorer row, not just this player's own
                    // goals; a row holds as many assisted goals as its score.
                    foreach (var m in db.Match_Scorer.ToList())
                    {
                        if (m.assist_player_id == id && m.assist_player_id != null)
                        {
                            assist += m.score;
                        }
                    }
                    // Scores are summed per match before the test, so rows of 2 and 1 in the same
                    // match make 3 and count as one hat trick.
                    hat_tricks = scorer_matches.GroupBy(m => m.match_id).Select(group => new { goals = group.Sum(m => m.score) })
                                 .Where(m => m.goals >= 3).Count();
                    var max_score = scorer_matches.GroupBy(m => m.match_id).Select(group => new { goals = group.Sum(m => m.score) });
                    // Max throws on an empty sequence, so a player with no goals keeps
                    // highest_score at 0.
                    if (max_score.Count() > 0)
                    {
                        highest_score = max_score.Max(m => m.goals);
                    }

                    // Raising played to at least scored means that, once goals is positive, the
                    // divisor is at least 1. For example, 4 goals in 2 scored matches with no
                    // played rows gives 4 / 2 = 2.0.
                    if (played_matches < scored_matches)
                        played_matches = scored_matches;
                    
                    if (goals > 0)
                    {
                        avg_goals = (double)goals / played_matches;
                        avg_goals = Math.Round(avg_goals, 2);
                    }

                    
                    // Matches are grouped by calendar day with the time truncated, then ordered by
                    // date for the chart series.
                    var matches_per_day = db.Matches.GroupBy(m => EntityFunctions.TruncateTime(m.match_date)).Select(m => new { Date = m.Key.Value, Count = m.Count() });
                    var match_days = matches_per_day.OrderBy(m => m.Date).ToList();
                    // Grouping is by player name, so scorer rows of players who share a name merge
                    // into one entry.
                    var goals_per_player = db.Match_Scorer.GroupBy(m => m.Player.name).Select(m => new { Name = m.Key, Goals = m.Sum(s => s.score) });
                    var top_scorers = goals_per_player.OrderByDescending(s => s.Goals).ToList();

                    List<KeyValuePair<string, string>> points = new List<KeyValuePair<string, string>>();
                    foreach(var p in match_days)
                    {
                        
                        // The invariant culture keeps chart dates in the same format whatever the
                        // server culture is.
                        points.Add(new KeyValuePair<string, string>(p.Date.ToString("yyyy-MM-dd" ,CultureInfo.InvariantCulture), p.Count.ToString()));
                    }
                    List<KeyValuePair<string, string>> scorer_points = new List<KeyValuePair<string, string>>();
                    foreach (var p in top_scorers)
                    {
                        scorer_points.Add(new KeyValuePair<string, string>(p.Name, p.Goals.ToString()));
                    }
                    double avg = 0.0;
                    try
                    {
                        // The average is rounded through a two-decimal string. With no defender
                        // rows, or a value that fails to convert, the exception is swallowed and
                        // the rating stays 0.0.
                        avg = Convert.ToDouble(String.Format("{0:0.00}", player.Match_Defender.Average(m => m.rating)));
                    }
                    catch (Exception)
                    {

                    }
                    

                    ViewBag.played_matches = played_matches;
                    ViewBag.scored_matches = scored_matches;
                    ViewBag.goals = goals;
                    ViewBag.avg_goals = avg_goals;
                    ViewBag.hat_tricks = hat_tricks;
                    ViewBag.highest_score = highest_score;
                    ViewBag.ever_total_matches = db.Matches.ToList().Count();
                    ViewBag.assists = assist;
                    ViewBag.solo_goals = solo_goals;
                    ViewBag.position = player.match_position;
                    ViewBag.rating = avg;
                    ViewBag.match_count = points;
                    ViewBag.top_scorers = scorer_points;
                    // Only news items with status 1 are shown.
                    ViewBag.news = db.News.Where(m => m.status == 1).ToList();
                    return View();
                }
                catch (Exception)
                {
                    return RedirectToAction("Index", "Home");
                }
            }
            else
            {
                // The base URL is the scheme, the authority and the application root. When it
                // lacks "local", only the scheme and the host are kept, which drops the port and
                // the app path.
                string baseUrl = string.Format("{0}://{1}{2}", Request.Url.Scheme,Request.Url.Authority, Url.Content("~"));
                if (!baseUrl.Contains("local"))
                {
                    baseUrl = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
                }
                return RedirectToAction("Index", "Home", new { returnurl = baseUrl + Request.RawUrl });
            }
        }

        /// <summary>
        /// Renders its view with no session check.
        /// </summary>
        public ActionResult analytics()
        {
            return View();
        }
	}
}
