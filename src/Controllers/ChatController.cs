/*
 * Shows the chat history to signed-in players by parsing a semicolon-delimited text file into
 * ChatObject records. Visitors without a Name in session are sent home with a return address for
 * this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;
using System.Web.Mvc;

namespace EvriMex.Controllers
{
    public class ChatController : Controller
    {


        /// <summary>
        /// One chat line: sender name, message, sender picture, time and recipient, all kept as the
        /// strings read from the file.
        /// </summary>
        public class ChatObject
        {
            public ChatObject()
            {

            }
            public ChatObject(String name, String message, String profileImage, String time, String to)
            {
                this.name = name;
                this.message = message;
                this.profileImage = profileImage;
                this.time = time;
                this.to = to;
            }

            public String name { get; set; }
            public String message { get; set; }

            public String profileImage { get; set; }
            public String time { get; set; }
            public String to { get; set; }
        }



        public ActionResult Index()
        {

            if (Session["Name"] != null)
            {
                


                List<ChatObject> chatObjList = new List<ChatObject>();
                char delimiter = ';';

                try
                {

                    string text = System.IO.File.ReadAllText(Server.MapPath("~/App_Data/chat.txt"));

                    // Records end in CRLF, so splitting on carriage return leaves a leading
                    // newline on each record after the first, which the name field strips. A final
                    // lone newline ends the loop.
                    String[] lines = text.Split('\r');

                    foreach (String line in lines)
                    {
                        if (line.Equals("\n"))
                        {
                            break;
                        }


                        String name = line.Split(delimiter)[0].Replace("\n", "");
                        // Fields past the fifth are ignored, and a record with fewer than five
                        // throws.
                        String message = line.Split(delimiter)[1];
                        String profileImage = line.Split(delimiter)[2];
                        String time = line.Split(delimiter)[3];
                        String to = line.Split(delimiter)[4];

                        chatObjList.Add(new ChatObject(name, message, profileImage, time, to));

                    }

                }
                catch (Exception e) {
                    // Errors such as a missing file or a short record show through ViewBag.error,
                    // and the view still gets the records parsed before the failure.
                    ViewBag.error = e.Message;
                }



                return View(chatObjList);
            }
            else
            {

                String url = string.Format("{0}://{1}{2}", Request.Url.Scheme, Request.Url.Authority, Url.Content("~"));

                if (!url.Contains("local"))
                {
                    url = string.Format("{0}://{1}", Request.Url.Scheme, Request.Url.Host);
                }

                return RedirectToAction("Index", "Home", new { returnUrl = url + Request.RawUrl });

                
            }


            

        }


       
    }
}
