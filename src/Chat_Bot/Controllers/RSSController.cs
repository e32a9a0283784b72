/*
 * Lists and saves RSS entries from T_RSS in the same way as the GIF endpoints: one DataDBContext
 * per action, entity fields copied into RSS_Response, and a null-or-set ID deciding between insert
 * and update in Save. Both list actions return the same fields, including Description. Neither
 * list is sorted, so rows come back in the order the database returns them.
 */
using Chat_Bot.Classes.Home;
using Chat_Bot.Classes.RSS;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Mvc;

namespace Chat_Bot.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class RSSController : ControllerBase
    {
        /// <summary>
        /// The endpoints are api/RSS/Get, api/RSS/GetFilter and api/RSS/Save.
        /// </summary>
        [HttpGet("[action]")]
        public ActionResult Get()
        {
            List<RSS_Response> List = new List<RSS_Response>();
            using (var ctx = new DataDBContext())
            {
                var RSS = ctx.T_RSS.ToList();
                foreach (var item in RSS)
                {
                    RSS_Response rss = new RSS_Response();
                    rss.ID = item.ID;
                    rss.Name = item.Name;
                    rss.Description = item.Description;
                    rss.Image = item.Image;
                    rss.Status = item.Status;
                    List.Add(rss);
                    
                }
            }

            return Ok(List);
        }

        [HttpGet("[action]")]
        public ActionResult GetFilter([FromQuery] RSS_Filter_Data Data)
        {
            List<RSS_Response> List = new List<RSS_Response>();
            using (var ctx = new DataDBContext())
            {
                // A null Data.ID matches every row; an ID with no match gives an empty list, not
                // 404.
                var RSS = ctx.T_RSS.Where(u => Data.ID == null ? true : u.ID == Data.ID).ToList();
                foreach (var item in RSS)
                {
                    RSS_Response rss = new RSS_Response();
                    rss.ID = item.ID;
                    rss.Name = item.Name;
                    rss.Description = item.Description;
                    rss.Image = item.Image;
                    rss.Status = item.Status;
                    List.Add(rss);
                    
                }
            }

            return Ok(List);
        }

        [HttpPost("[action]")]
        public ActionResult Save([FromBody] RSS_Save_Data Data)
        {
            using (var ctx = new DataDBContext())
            {
                T_RSS rss = new T_RSS();
                // A null ID inserts a new row, and Date is set only here with the server's local
                // time.
                if (Data.ID == null)
                {
                    rss.Name = Data.Name;
                    rss.Description = Data.Description;
                    rss.Image = Data.Image;
                    rss.Status = Data.Status;
                    rss.Date = DateTime.Now;
                    ctx.T_RSS.Add(rss);
                }
                else
                {
                    rss = ctx.T_RSS.FirstOrDefault(u => u.ID == Data.ID);
                    if (rss == null)
                    {
                        // An ID with no row gets 404 instead of creating one.
                        return NotFound();
                    }
                    rss.Name = Data.Name;
                    rss.Description = Data.Description;
                    rss.Image = Data.Image;
                    rss.Status = Data.Status;
                }
                ctx.SaveChanges();
                
            }

            // Returns 0 on success, without the saved row's ID.
            return Ok(0);
        }
    }
}
