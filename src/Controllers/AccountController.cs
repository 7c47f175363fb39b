/*
 * Handles sign-in and sign-out by keeping the signed-in player's name, id, role, picture and fund
 * count in session state. Login matches the password, run through PlayerController.Encrypt,
 * against the Players table, stamps the login time and redirects to the return address held in
 * session. LogOff stamps the logout time and clears the same keys. RenewCurrentUser rebuilds the
 * request principal from the forms-authentication cookie, apart from the session.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Mvc;
using EvriMex.Models;
using System.Data.Entity;



namespace EvriMex.Controllers
{
    public class AccountController : Controller
    {
        private EverDBEntities db = new EverDBEntities();
        [HttpPost]
        public ActionResult Login(Player player,string returnUrl)
        {
            
            String url;


            try
            {
                
                // Throws if the session holds no return address. The catch below then sends the
                // user home with returnUrl set to failed, the same path taken by any other error.
                url = Session["returnAfterLoginToUrl"].ToString();

                Player p = new Player();
               
                // On an empty Players table a single admin is seeded first, so the lookup below
                // can succeed on a fresh database.
                if (db.Players.Count() == 0)
                {
                    p.name = "Jordan";
                    p.username = "jordan";
                    p.password = PlayerController.Encrypt("CHANGE_ME");
                    p.role = "Admin";
                    db.Players.Add(p);
                    db.SaveChanges();
                }
                // The first admin, too, signs in only with its own username and password.
                string pass = PlayerController.Encrypt(player.password);
                // First throws when no player matches, so a wrong username or password ends in the
                // catch block and a redirect with returnUrl failed.
                p = db.Players.First(m => m.username == player.username && m.password == pass);
                if (p != null)
                {
                    Session["Name"] = p.name;
                    Session["Id"] = p.player_id;
                    Session["Role"] = p.role;

                    if (p.profile_image != null)
                    {
                        Session["ProfilePic"] = p.profile_image;
                    }
                    else
                    {

                        // Builds the site root from scheme, authority and application path. Unless
                        // it contains local, only scheme and host are kept, which drops port and
                        // path; a localhost authority keeps its port.
                        String pp = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));
                        if (!pp.Contains("local"))
                            pp = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);

                        Session["ProfilePic"] = pp + "/Images/Players/profile.jpg";
                    }


                    p.last_login_date = DateTime.Now;
                    db.SaveChanges();

                    // Counts active funds minus the funds linked to this player, e.g. 10 active
                    // and 3 linked gives 7.
                    Session["my_funds"] = db.Funds.Count(m => m.status == (int)ENUM.FUND_STATUS.ACTIVE) - p.Funds.Count;

                    // Redirects back only to a nonempty address, other than failed, that passes
                    // IsLocalOrSameHostUrl; anything else lands on the dashboard.
                    if (url != "" && url != "failed" && IsLocalOrSameHostUrl(url))  
                    {
                        return Redirect(url); 
                    }
                    else
                    {
                        return RedirectToAction("Index", "Dashboard");
                    }
          
                
                }
                else
                {
                    return RedirectToAction("Index", "Home", new { returnUrl = url });
                }
                
                
            }
            catch {


                return RedirectToAction("Index", "Home", new { returnUrl = "failed" });
            }
        }


        /// <summary>
        /// Accepts app-relative URLs, or absolute http or https URLs whose host equals the request
        /// host ignoring case. Port and path are not compared, so another port on the same host
        /// passes.
        /// </summary>
        private bool IsLocalOrSameHostUrl(string url)
        {
            if (Url.IsLocalUrl(url))
            {
                return true;
            }
            Uri target;
            return Uri.TryCreate(url, UriKind.Absolute, out target)
                && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
                && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Rebuilds HttpContext.User from the forms-authentication cookie; a missing cookie, null
        /// ticket or expired ticket leaves the user unchanged. With sliding expiration an old
        /// ticket is renewed. Roles come from UserData split on commas, so Admin,Player gives two
        /// roles.
        /// </summary>
        public void RenewCurrentUser()
        {
            HttpCookie authCookie = System.Web.HttpContext.Current.Request.Cookies[FormsAuthentication.FormsCookieName];

            if (authCookie != null)
            {
                FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(authCookie.Value);

               
                if ((ticket != null) && !(ticket.Expired))
                {
                   
                    FormsAuthenticationTicket renewedTicket = ticket;

             
                    if (FormsAuthentication.SlidingExpiration)
                    {
                        renewedTicket = FormsAuthentication.RenewTicketIfOld(ticket);
                    }


                    string data = renewedTicket.UserData;
                    string[] roles = data.Split(',');

                  
                    System.Web.HttpContext.Current.User = new System.Security.Principal.GenericPrincipal(
                          new FormsIdentity(renewedTicket), roles);
                }
            }
        }

        /// <summary>
        /// Only redirects home when no Name is in session. Otherwise it stamps the logout time on
        /// the player whose id is in session, clears the keys, abandons the session and signs out.
        /// </summary>
        public ActionResult LogOff()
        {
            if (Session["Name"] != null)
            {
                int id = Int32.Parse(Session["Id"].ToString());
                Player p = db.Players.Single(m => m.player_id == id);
                p.last_logout_date = DateTime.Now;
                db.SaveChanges();

                Session["Id"] = null;
                Session["login"] = null;
                Session["user_id"] = null;
                Session["Name"] = null;
                Session["designation"] = null;
                Session["experience"] = null;
                Session["Role"] = null;
                Session["ProfilePic"] = null;
                Session["returnAfterLoginToUrl"] = null;
                Session["playerEditUrl"] = null;
                Session["my_funds"] = null;

                Session.Abandon();
                Session.Clear();
                Session.RemoveAll();
                FormsAuthentication.SignOut();
            }
            return RedirectToAction("Index", "Home");
        }
    }
}
