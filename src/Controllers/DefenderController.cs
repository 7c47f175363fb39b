/*
 * Lets a signed-in user list all defender ratings and enter ratings for one match's defenders.
 * Each action first checks the session for a name and otherwise redirects to the home page with a
 * return address. The posted form replaces all of the match's stored defender ratings in a single
 * save.
 */
namespace EvriMex.Controllers
{
    using EvriMex.Models;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.UI;

    public class DefenderController : Controller
    {
        /// <summary>
        /// One data context per controller instance; the POST action's removals and additions are
        /// tracked here until its single SaveChanges call.
        /// </summary>
        private EverDBEntities db = new EverDBEntities();

        public ActionResult Index()
        {
            if (Session["Name"] != null)
            {
                // Match and Player are eagerly loaded with each rating so the view can read them
                // directly.
                return View(db.Match_Defender.Include(m => m.Match).Include(m => m.Player).ToList());
            }
            // Authority keeps the port and Url.Content adds the application root; for any host
            // without "local" in it, the address is rebuilt from scheme and host alone, dropping
            // both.
            string str_url = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));
            if (!str_url.Contains("local"))
                str_url = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            // The home page receives the full return address as the returnUrl parameter so it can
            // send the user back after sign-in.
            return RedirectToAction("Index", "Home", new { returnUrl = str_url + Request.RawUrl });
        }

        public ActionResult Rating(int match_id)
        {
            if (Session["Name"] != null)
            {
                Match match = db.Matches.Find(match_id);
                if (match == null)
                {
                    return HttpNotFound();
                }

                // Added on every GET so the form always shows this prompt as a model-level error.
                ModelState.AddModelError(string.Empty, "Please add rating for defender(s) in this match.");

                ViewBag.players = match.Players.Count;
                // Dropdown options use each player's player_id as value and name as text, limited
                // to this match's players.
                ViewBag.player_id = new SelectList(match.Players, "player_id", "name");
                return View();
            }
            string str_url = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));
            if (!str_url.Contains("local"))
                str_url = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            return RedirectToAction("Index", "Home", new { returnUrl = str_url + Request.RawUrl });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Rating(int match_id, Match_Scorer match_scorer)
        {
            if (Session["Name"] != null)
            {
                Match match = db.Matches.Find(match_id);
                // Form fields with repeated names arrive comma-joined, so the descriptions, which
                // may hold commas, are taken one by one.
                string[] player_id = Request["player_id"].Split(',');
                string[] rate_description = Request.Form.GetValues("rate_description");
                string[] rating = Request["rating"].Split(',');

                // Empty entries are dropped from each array separately, so a blank rating or
                // description shortens only its own array.
                player_id = player_id.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                rate_description = rate_description.Where(x => !string.IsNullOrEmpty(x)).ToArray();
                rating = rating.Where(x => !string.IsNullOrEmpty(x)).ToArray();

                // For example, two players with ratings 3 and 4 but one blank description give
                // lengths 2, 2 and 1, so the user is sent back to the form.
                if (player_id.Length != rating.Length || player_id.Length != rate_description.Length)
                {
                    ModelState.AddModelError(string.Empty, "Please add rating for defender(s) in this match.");
                    // The message goes in the session because ModelState does not survive the
                    // redirect; it is cleared below once the input passes.
                    Session["ratingError"] = "Rating and description of player is required.";
                    return RedirectToAction("Rating", "Defender", new { match_id = match_id });
                }
                Session["ratingError"] = null;

                List<Match_Defender> defender = new List<Match_Defender>();

                List<int> players = new List<int>();
                List<int> ratings = new List<int>();

                for (int i = 0; i < player_id.Length; i++)
                {
                    string pl_id = player_id[i];
                    int player = 0;

                    if (pl_id != "")
                    {
                        // int.Parse throws on non-numeric input, ending the request with an
                        // exception instead of a redirect.
                        player = int.Parse(pl_id);
                    }
                    else
                    {
                        return RedirectToAction("Rating", "Defender", new { match_id = match_id });
                    }

                    players.Add(player);
                }

                for (int i = 0; i < rating.Length; i++)
                {
                    ratings.Add(int.Parse(rating[i]));
                }

                for (int i = 0; i < players.Count; i++)
                {
                    // Arrays are matched by position: the i-th player gets the i-th rating and
                    // description.
                    defender.Add(new Match_Defender(players[i], match_id, ratings[i], rate_description[i]));
                }


                // Grouping by player_id keeps only the first row per player, so a defender picked
                // twice is stored once with the first rating given.
                var query = from m in defender
                            group m by new
                            { m.player_id }
                                into @group
                                select new
                                {
                                    player_id = @group.First().player_id,
                                    match_id = @group.First().match_id,
                                    rate_desc = @group.First().rate_description,
                                    rating = @group.First().rating,
                                };

                // Existing ratings for the match are removed first, so the post replaces rather
                // than merges.
                if (match.Match_Defender.Count > 0)
                {
                    foreach (Match_Defender match_defender in match.Match_Defender.ToList())
                    {
                        db.Match_Defender.Remove(match_defender);
                    }
                }

                foreach (var match_defender in query.ToList())
                {
                    db.Match_Defender.Add(new Match_Defender(match_defender.player_id, match_defender.match_id, match_defender.rating, match_defender.rate_desc));
                }


                // Removals and additions are committed together here.
                db.SaveChanges();
                return RedirectToAction("Index", "Match");
            }
            string str_url = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));
            if (!str_url.Contains("local"))
                str_url = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            return RedirectToAction("Index", "Home", new { returnUrl = str_url + Request.RawUrl });
        }
    }
}
