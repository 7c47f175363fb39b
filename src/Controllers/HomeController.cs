/*
 * Serves the public home page, the admin page for swapping the three site background images, and a
 * contact-mail endpoint, all backed by the entity context and the session. Index joins matches to
 * team names, picks recent and upcoming fixtures and club totals, and stores them in session slots
 * for the views. settings reads the background list from App_Data/uploads.txt into three session
 * paths, falling back to default images. The POST upload saves any new images, merges them with
 * the current session paths, rewrites the file and reloads settings, so settings must have run
 * earlier in the session.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net;
using System.Net.Mail;
using EvriMex.Models;
using System.Web.Security;
using System.Text.RegularExpressions;

namespace EvriMex.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One context per controller instance, shared by every action in the request.
        /// </summary>
        private EverDBEntities db = new EverDBEntities();

        // GET: Home
        public ActionResult Index(string returnUrl = "")
        {
            var matches = db.Matches.ToList();
            var match_details = new List<Match_Details>();
            var teams = db.Teams.ToList();

            Session["returnAfterLoginToUrl"] = returnUrl;


            // Resolves both team ids to names; a team id with no matching row leaves its name as
            // an empty string, and if both ids are equal only our_team is filled because of the
            // else-if.
            foreach (var item in matches)
            {
                string our_team = "";
                string opponent = "";

                foreach (var t in teams)
                {
                    if (item.team_one == t.team_id)
                    {
                        our_team = t.name;
                    }
                    else if (item.team_two == t.team_id)
                    {
                        opponent = t.name;
                    }
                }


                match_details.Add(new Match_Details(our_team, opponent, item.team_one_score, item.team_two_score, item.venue, item.duration, item.match_type, item.match_date, item.match_id, item.match_description, 0.0, 0));
            }

            // A match counts as played only when both scores are set; the newest four are kept, so
            // fewer than four played matches leave later slots empty.
            var latest_matches_played = match_details.Where(m => m.team_one_score != null && m.team_two_score != null)
                .OrderByDescending(m => m.match_date).Take(4).ToList();

            // The next fixture is the earliest unscored match dated today or later, so a match
            // earlier today still qualifies.
            var latest_matches_to_be_played = match_details.Where(m => m.team_one_score == null && m.team_two_score == null
            && m.match_date >= DateTime.Now.Date).OrderBy(m => m.match_date).Take(1).ToList();

            // Each slot is cleared explicitly so values from an earlier visit in the same session
            // cannot linger when fewer matches exist.
            if (latest_matches_played.Count > 0)
            {
                Session["match1"] = latest_matches_played[0];
            }
            else
                Session["match1"] = null;

            if (latest_matches_played.Count > 1)
            {
                Session["match2"] = latest_matches_played[1];
            }
            else
                Session["match2"] = null;

            if (latest_matches_played.Count > 2)
            {
                Session["match3"] = latest_matches_played[2];
            }
            else
                Session["match3"] = null;

            if (latest_matches_played.Count > 3)
            {
                Session["match4"] = latest_matches_played[3];
            }
            else
                Session["match4"] = null;

            if (latest_matches_to_be_played.Count() > 0)
            {
                Session["nextMatch"] = latest_matches_to_be_played[0];
            }
            else
                Session["nextMatch"] = null;

            Session["loginWindow"] = returnUrl;

            // Counted in the database rather than from match_details, but with the same played
            // rule of both scores present.
            int played_matches_count = db.Matches.Count(m => m.team_one_score != null && m.team_two_score != null);
            int opponent_team_count = db.Teams.Count();
            int ever_players_count = db.Players.Count();

            Session["played_matches"] = played_matches_count;
            Session["opponent_teams"] = opponent_team_count;
            Session["ever_players"] = ever_players_count;

            // Refreshes the background paths on every home page visit.
            settings();

            return View(latest_matches_played);
        }

        // GET:about
        public ActionResult about()
        {
            return View();
        }


        public ActionResult uploads()
        {
            // Unauthenticated visitors are sent to the home page with this page's address as
            // returnUrl; signed-in users without an Admin or Super User role go to the dashboard.
            if (Session["Name"] != null)
            {
                if (Session["Role"].ToString().Equals("Admin") || Session["Role"].ToString().Equals("Super User"))
                {
                    settings();
                    return View();
                }
                else
                    return RedirectToAction("Index", "Dashboard");
            }



            // When the address does not contain "local", the port and application path are dropped
            // and only scheme and host are kept.
            string URL = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));

            if (!URL.Contains("local"))
            {
                URL = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            }

            return RedirectToAction("Index", "Home", new { returnUrl = URL + Request.RawUrl });
        }

        public void settings()
        {
            try
            {

                // A missing file yields an empty string, whose split gives one element and so
                // takes the default branch.
                string allBGPath = System.IO.File.Exists(Server.MapPath("~/App_Data/uploads.txt"))
                    ? System.IO.File.ReadAllText(Server.MapPath("~/App_Data/uploads.txt")) : "";

                // The file written by uploadContentToFile, "bg1,a\r\nbg2,b\r\nbg3,c", splits into
                // exactly three parts; parts two and three keep a leading newline, which sits
                // before the comma and so does not reach the path taken from index 1.
                var all_Paths = allBGPath.Split('\r');


                // Reset first, so if anything below throws, the swallowed exception leaves the
                // paths null rather than stale.
                Session["backgroundPath1"] = null;
                Session["backgroundPath2"] = null;
                Session["backgroundPath3"] = null;

                // Any other segment count, including a trailing line break that makes four, falls
                // back to the three default images.
                if (all_Paths.Length == 3)
                {
                    Session["backgroundPath1"] = (all_Paths[0].Split(','))[1];
                    Session["backgroundPath2"] = (all_Paths[1].Split(','))[1];
                    Session["backgroundPath3"] = (all_Paths[2].Split(','))[1];
                }
                else
                {
                    string URL = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));

                    if (!URL.Contains("local"))
                    {
                        URL = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
                    }
                    var path1 = URL + "/data1/images/e30.jpg";
                    var path2 = URL + "/data1/images/e18.jpg";
                    var path3 = URL + "/data1/images/e25.jpg";

                    Session["backgroundPath1"] = path1;
                    Session["backgroundPath2"] = path2;
                    Session["backgroundPath3"] = path3;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Overwrites the whole file with one "name,path" line per slot in the order settings
        /// expects.
        /// </summary>
        private void uploadContentToFile(string bg1, string bg2, string bg3)
        {
            string allStatus = "bg1," + bg1 + "\r\n" + "bg2,"
                + bg2 + "\r\n" + "bg3," + bg3;

            string path = Server.MapPath("~/App_Data/uploads.txt");
            System.IO.File.WriteAllText(path, allStatus);
        }

        private string BGFileUpload(HttpPostedFileBase file, string filename)
        {
            string URL = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));

            if (!URL.Contains("local"))
            {
                URL = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            }

            // Spaces are removed, then anything other than letters, digits, spaces and hyphens, so
            // "bg1" stays "bg1".
            Regex rgx = new Regex("[^a-zA-Z0-9 -]");
            filename = rgx.Replace(filename.Replace(" ", ""), "");
            string path = null;
            string extension = file != null ? Path.GetExtension(Path.GetFileName(file.FileName)) : null;
            // The image check uses the uploaded file's extension, so "photo.PNG" saves as
            // "bg1.PNG"; no file, no extension or a non-image type returns null without saving.
            if (file != null && !string.IsNullOrEmpty(extension)
                && MimeMapping.GetMimeMapping(filename + extension).StartsWith("image/", StringComparison.OrdinalIgnoreCase))
            {
                string pic = filename + extension;
                path = URL + "/data1/images/" + pic;
                string file_path = System.IO.Path.Combine(Server.MapPath("~/data1/images/"), pic);
                // A file of the same name is overwritten, so each slot keeps a single image per
                // extension.
                file.SaveAs(file_path);
            }
            return path;
        }

        /// <summary>
        /// Form model binding one optional file input to each of the three background slots.
        /// </summary>
        public class Upload_Images
        {
            public HttpPostedFileBase bg1 { get; set; }
            public HttpPostedFileBase bg2 { get; set; }
            public HttpPostedFileBase bg3 { get; set; }
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        public ActionResult uploads(Upload_Images images)
        {
            if (Session["Name"] != null)
            {
                if (Session["Role"].ToString().Equals("Admin") || Session["Role"].ToString().Equals("Super User"))
                {
            if (ModelState.IsValid)
            {
                string bg1 = BGFileUpload(images.bg1, "bg1");

                string bg2 = BGFileUpload(images.bg2, "bg2");

                string bg3 = BGFileUpload(images.bg3, "bg3");

                // A slot with no valid new image keeps its current path from the session, which
                // settings must have filled beforehand.
                if (bg1 == null)
                    bg1 = Session["backgroundPath1"].ToString();

                if (bg2 == null)
                    bg2 = Session["backgroundPath2"].ToString();

                if (bg3 == null)
                    bg3 = Session["backgroundPath3"].ToString();

                uploadContentToFile(bg1, bg2, bg3);
                // Reloads the session paths from the file just written so the next page shows the
                // new backgrounds.
                settings();
                return Redirect(Request.UrlReferrer.LocalPath);

            }
            // Reached only when model binding failed; the same role checks as the GET action
            // apply.
            return View();
                }
                else
                    return RedirectToAction("Index", "Dashboard");
            }

            string URL = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));

            if (!URL.Contains("local"))
            {
                URL = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
            }

            return RedirectToAction("Index", "Home", new { returnUrl = URL + Request.RawUrl });
        }

        public ActionResult SendEmail(string name, string sub, string body)
        {
            try
            {
                var fromEmail = "info@mailhost.example";
                var senderEmail = "info@mailhost.example";
                var password = "YOUR_SMTP_PASSWORD";
                var receiverEmails = "info@mailhost.example";

                var toAddresses = new MailAddressCollection();

                // The receiver string may hold several comma-separated addresses; empty entries
                // are skipped and each gets the same display name.
                foreach (var s in receiverEmails.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries))
                {
                    MailAddress sendTo = new MailAddress(s, "Sports Club");
                    toAddresses.Add(sendTo);
                }

                MailMessage mail = new MailMessage();
                SmtpClient SmtpServer = new SmtpClient(System.Configuration.ConfigurationManager.AppSettings["SmtpHost"]);

                // The signed-in user's id, role and name are taken from the session; for anonymous
                // senders these parts are blank.
                mail.Body = "I am " + name + "\n-----------------------------\nMessage: \n" + body
                    + " \n-----------------------------\nUser Information:\nPlayer Id: " + Session["Id"] +
                    "\nRole: " + Session["Role"] + "\nName: " + Session["Name"];
                mail.From = new MailAddress(fromEmail);
                foreach (var to in toAddresses)
                    mail.To.Add(to);
                mail.Subject = sub;

                // Port 587 with EnableSsl uses STARTTLS on the host named in the SmtpHost app
                // setting.
                SmtpServer.Port = 587;
                SmtpServer.Credentials = new System.Net.NetworkCredential(senderEmail, password);
                SmtpServer.EnableSsl = true;
                SmtpServer.DeliveryMethod = SmtpDeliveryMethod.Network;
                SmtpServer.Send(mail);
                ViewBag.Message = "Sent";

            }
            catch (Exception)
            {
                // Any failure while building or sending the message, including a malformed
                // address, is reported to the caller only as false.
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            return Json(true, JsonRequestBehavior.AllowGet);
        }

    }
}
