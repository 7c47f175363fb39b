/*
 * Serves the list, detail, create, edit and delete pages for goal-scorer records, reading and
 * writing them through one Entity Framework context held by the controller. Every action first
 * checks the "Name" session value; without it the user is sent to Home's Index with a returnUrl
 * rebuilt from the current request. The POST Create replaces a match's whole scorer list: it pairs
 * posted scorer and assist ids, merges repeated pairs into goal counts, removes the old rows, adds
 * the new ones plus clean-sheet rows for goalkeepers, and saves once. Match_Scorer_Details is a
 * plain property holder for one scorer's display data.
 */
using System;


using System.Collections.Generic;

using System.Linq;

using System.Web;

using System.Web.Mvc;

using EvriMex.Models;

using EntityState = System.Data.Entity.EntityState;

namespace EvriMex.Controllers
{
    using System.Data.Entity;

    public class ScoreController : Controller
    {
        /// <summary>
        /// One context per controller instance; every action shares it, and Dispose releases it
        /// when the controller is disposed.
        /// </summary>
        private EverDBEntities db = new EverDBEntities();

        public ActionResult Index()
        {
            if (Session["Name"] != null)
            {
                // Include eager-loads each scorer's Match and Player, so the view can show them
                // without separate queries per row.
                var match_scorer = db.Match_Scorer.Include(m => m.Match).Include(m => m.Player);
                return View(match_scorer.ToList());
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                // Off a local host the base URL becomes the scheme and host name, without the port,
                // before the requested path is appended.
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }

        }

        /// <summary>
        /// When no id is given it defaults to 0, so Find returns null and the action answers 404
        /// unless a row has key 0.
        /// </summary>
        public ActionResult Details(int id = 0)
        {
            if (Session["Name"] != null)
            {
                Match_Scorer match_scorer = db.Match_Scorer.Find(id);
                if (match_scorer == null)
                {
                    return HttpNotFound();
                }
                return View(match_scorer);
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }
        }

        public ActionResult Create(int match_id)
        {
            if (Session["Name"] != null)
            {
                // The scorer form is built from one match, so an unknown match_id ends in 404
                // before any view data is set.
                var search_match = db.Matches.Find(match_id);
                if (search_match == null)
                {
                    return HttpNotFound();
                }

                // A model-level error with an empty key is shown as a prompt in the view's
                // validation summary, not tied to any one field.
                ModelState.AddModelError(string.Empty, "Please add goal scorer(s).");

                ViewBag.team_one_score = search_match.team_one_score;

                ViewBag.players = search_match.Players.Count;

                // Only players linked to this match are offered, using player_id as the value and
                // name as the text.
                ViewBag.player_id = new SelectList(search_match.Players, "player_id", "name");

                return View();
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }


        }

        //
        // POST: /Score/Create

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Create(int match_id, Match_Scorer match_scorer)
        {
            if (Session["Name"] != null)
            {
                var search_match = db.Matches.Find(match_id);

                // Form fields posted with one name arrive as a single comma-joined string, so the
                // ids are split below; the descriptions are taken one by one, as they may hold commas.
                string player_ids = Request["player_id"];

                // The ids alternate scorer then assist: "4,7,5," splits into ["4","7","5",""],
                // giving scorer 4 assisted by 7 and scorer 5 with no assist.
                var selected_player_ids = player_ids.Split(',');

                // Descriptions are indexed by scorer position below, so there must be at least one
                // per scorer, and each scorer id needs an assist entry after it.
                var descriptions = Request.Form.GetValues("score_description");

                List<Match_Scorer> match_scorers = new List<Match_Scorer>();

                List<int> temp_player_ids = new List<int>();

                List<int?> temp_assist_ids = new List<int?>();

                for (int i = 0; i < selected_player_ids.Length; i++)
                {
                    // An even index is a scorer, which is required; an empty scorer sends the user
                    // back to the Create form and nothing is saved.
                    if (i % 2 == 0)
                    {
                        string temp_item = selected_player_ids[i];

                        int temp_int = 0;

                        if (temp_item != "")
                        {
                            // Int32.Parse throws a FormatException on text that is not a whole
                            // number.
                            temp_int = Int32.Parse(temp_item);
                        }
                        else
                        {
                            return RedirectToAction("Create", "Score", new { match_id = match_id });
                        }
                        temp_player_ids.Add(temp_int);
                    }
                    else if (i % 2 != 0)
                    {
                        // An odd index is the optional assist; an empty value is stored as null,
                        // meaning no assist.
                        string temp_item = selected_player_ids[i];

                        int? temp_int = null;

                        if (temp_item != "")
                        {
                            temp_int = Int32.Parse(temp_item);
                        }
                        temp_assist_ids.Add(temp_int);
                    }
                }

                for (int i = 0; i < temp_player_ids.Count; i++)
                {
                    // Each pair becomes a provisional row worth one goal, matched to the
                    // description at the same position.
                    match_scorers.Add(new Match_Scorer(temp_player_ids[i], match_id, 1, descriptions[i], temp_assist_ids[i]));
                }

                // Rows with the same scorer and assist merge into one, with goals set to the group
                // size: (4,7),(4,7),(4,null) gives player 4 with 2 goals assisted by 7 and player
                // 4 with 1 unassisted goal. Only the first description in each group is kept.
                var query = from m in match_scorers
                            group m by new { m.player_id, m.assist_player_id } into @group
                            select new
                            {
                                player_id = @group.First().player_id,
                                match_id = @group.First().match_id,
                                goals = @group.Count(),
                                score_desc = @group.First().score_description,
                                assist_id = @group.First().assist_player_id
                            };

                // Removing the match's existing scorer rows makes this post replace the list
                // instead of adding to it.
                if (search_match.Match_Scorer.Count > 0)
                {
                    // Copying to a list first keeps the removals from changing the collection
                    // while it is being enumerated.
                    var old_scorers = search_match.Match_Scorer.ToList();

                    foreach (var m in old_scorers)
                    {
                        db.Match_Scorer.Remove(m);
                    }
                }

                // The grouping query is deferred; it runs here.
                var match_scorers_list = query.ToList();

                foreach (var m in match_scorers_list)
                {
                    db.Match_Scorer.Add(new Match_Scorer(m.player_id, m.match_id, m.goals, m.score_desc, m.assist_id));
                }

                // A zero for the second team counts as a clean sheet: each match player whose
                // position contains "keep", in any letter case, gets a row with 0 goals and no
                // assist.
                if (search_match.team_two_score == 0)
                {
                    var players = from p in search_match.Players
                                  where p.match_position != null && p.match_position.ToLower().Contains("keep")
                                  select p;

                    if (players != null)
                    {
                        foreach (var p in players.ToList())
                        {
                            db.Match_Scorer.Add(new Match_Scorer(p.player_id, match_id, 0, "Clean Sheet :-)", null));
                        }
                    }
                }

                // One save commits the removals, the new scorer rows and the clean-sheet rows
                // together.
                db.SaveChanges();

                // After saving, the user lands on the match list, not on the scorer list.
                return RedirectToAction("Index", "Match");
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }


        }

        //
        // GET: /Score/Edit/5

        public ActionResult Edit(int id = 0)
        {
            if (Session["Name"] != null)
            {
                Match_Scorer match_scorer = db.Match_Scorer.Find(id);
                if (match_scorer == null)
                {
                    return HttpNotFound();
                }
                // Both lists preselect the record's current match and player; matches are shown by
                // venue.
                ViewBag.match_id = new SelectList(db.Matches, "match_id", "venue", match_scorer.match_id);
                ViewBag.player_id = new SelectList(db.Players, "player_id", "name", match_scorer.player_id);
                return View(match_scorer);
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }

        }

        //
        // POST: /Score/Edit/5

        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult Edit(Match_Scorer match_scorer)
        {
            if (Session["Name"] != null)
            {
                // When validation fails, the lists are rebuilt, because ViewBag data does not
                // carry over from the GET request.
                if (ModelState.IsValid)
                {
                    // Marking the posted object Modified makes the save update every mapped column
                    // of the row with that key, not only changed ones.
                    db.Entry(match_scorer).State = EntityState.Modified;
                    db.SaveChanges();
                    return RedirectToAction("Index");
                }
                ViewBag.match_id = new SelectList(db.Matches, "match_id", "venue", match_scorer.match_id);
                ViewBag.player_id = new SelectList(db.Players, "player_id", "name", match_scorer.player_id);
                return View(match_scorer);

            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }


        }

        //
        // GET: /Score/Delete/5

        public ActionResult Delete(int id = 0)
        {
            // The GET only shows a confirmation page; deletion happens in the POST that shares
            // this action name.
            if (Session["Name"] != null)
            {
                Match_Scorer match_scorer = db.Match_Scorer.Find(id);
                if (match_scorer == null)
                {
                    return HttpNotFound();
                }
                return View(match_scorer);
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }
        }

        //
        // POST: /Score/Delete/5

        [ActionName("Delete")]
        [ValidateAntiForgeryToken]
        [HttpPost]
        public ActionResult DeleteConfirmed(int id)
        {
            if (Session["Name"] != null)
            {
                Match_Scorer match_scorer = db.Match_Scorer.Find(id);
                if (match_scorer == null)
                {
                    return HttpNotFound();
                }
                // Deleting a row that no longer exists returns 404 instead of an error from the
                // context.
                db.Match_Scorer.Remove(match_scorer);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            else
            {
                string baseURL = this.Request.Url.Scheme + "://"
                         + Request.Url.Authority + Url.Content("~");
                if (!baseURL.Contains("local"))
                {
                    baseURL = this.Request.Url.Scheme + "://" + Request.Url.Host;
                }
                return RedirectToAction("Index", "Home", new { returnUrl = baseURL + Request.RawUrl });
            }
        }

        /// <summary>
        /// The context is disposed together with the controller, closing its database resources
        /// once the request ends.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Flat holder for one scorer's display data, with the assist player and match position kept as
    /// strings.
    /// </summary>
    public class Match_Scorer_Details
    {
        /// <summary>
        /// A parameterless constructor lets the properties be set one by one, for example by object
        /// initializers or model binding.
        /// </summary>
        public Match_Scorer_Details()
        {

        }

        /// <summary>
        /// Assigns the arguments in order to player_id, name, score, score_description,
        /// assist_player and match_position.
        /// </summary>
        public Match_Scorer_Details(int pid, string name, int sc, string scd, string api, string mp)
        {
            player_id = pid;
            this.name = name;
            score = sc;
            score_description = scd;
            assist_player = api;
            match_position = mp;
        }

        public int player_id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public int score
        {
            get;
            set;
        }

        public string score_description
        {
            get;
            set;
        }

        public string assist_player
        {
            get;
            set;
        }

        public string match_position
        {
            get;
            set;
        }
    }
}
