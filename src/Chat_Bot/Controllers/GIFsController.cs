/*
 * Lists GIF entries stored in T_GIFs and saves new or edited ones; each action opens its own
 * DataDBContext and copies entity fields into GIFs_Response objects. Get and GetFilter both sort
 * by Date, newest first. Only GetFilter includes Description, and its optional ID narrows the list
 * to one entry. Save inserts when no ID is given and updates otherwise.
 */
using Chat_Bot.Classes.GIFs;
using Chat_Bot.Models;
using Microsoft.AspNetCore.Mvc;

namespace Chat_Bot.Controllers
{
    /// <summary>
    /// The endpoints are api/GIFs/Get, api/GIFs/GetFilter and api/GIFs/Save.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    public class GIFsController : ControllerBase
    {
        [HttpGet("[action]")]
        public ActionResult Get()
        {
            List<GIFs_Response> List = new List<GIFs_Response>();
            using (var ctx = new DataDBContext())
            {
                // The full list, without Description, newest Date first.
                var GIFs = ctx.T_GIFs.OrderByDescending(u => u.Date).ToList();
                foreach (var item in GIFs)
                {
                    GIFs_Response GIF = new GIFs_Response();
                    GIF.ID = item.ID;
                    GIF.Title = item.Title;
                    GIF.Teaser = item.Teaser;
                    GIF.Img = item.Img;
                    GIF.Status = item.Status;
                    List.Add(GIF);
                    
                }
            }

            return Ok(List);
        }

        [HttpGet("[action]")]
        public ActionResult GetFilter([FromQuery] GIFs_Filter_Data Data)
        {
            List<GIFs_Response> List = new List<GIFs_Response>();
            using (var ctx = new DataDBContext())
            {
                // A null Data.ID makes the condition true for every row, so all GIFs are returned.
                // An ID with no match returns an empty list rather than 404.
                var GIFs = ctx.T_GIFs.Where(u => Data.ID == null ? true : u.ID == Data.ID).OrderByDescending(u => u.Date).ToList();
                foreach (var item in GIFs)
                {
                    GIFs_Response GIF = new GIFs_Response();
                    GIF.ID = item.ID;
                    GIF.Title = item.Title;
                    GIF.Teaser = item.Teaser;
                    GIF.Img = item.Img;
                    GIF.Description = item.Description;
                    GIF.Status = item.Status;
                    List.Add(GIF);

                }
            }

            return Ok(List);
        }

        [HttpPost("[action]")]
        public ActionResult Save([FromBody] GIFs_Save_Data Data)
        {
            using (var ctx = new DataDBContext())
            {
                T_GIFs GIF = new T_GIFs();
                // A null ID creates a row stamped with the server's local time; that Date drives
                // the list ordering and is left unchanged on update.
                if (Data.ID == null)
                {
                    GIF.Description = Data.Description;
                    GIF.Title = Data.Title;
                    GIF.Teaser = Data.Teaser;
                    GIF.Img = Data.Img;
                    GIF.Status = Data.Status;
                    GIF.Date = DateTime.Now;
                    ctx.T_GIFs.Add(GIF);
                }
                else
                {
                    GIF = ctx.T_GIFs.FirstOrDefault(u => u.ID == Data.ID);
                    if (GIF == null)
                    {
                        // An ID with no row gets 404 instead of creating one.
                        return NotFound();
                    }
                    GIF.Description = Data.Description;
                    GIF.Title = Data.Title;
                    GIF.Teaser = Data.Teaser;
                    GIF.Img = Data.Img;
                    GIF.Status = Data.Status;
                }
                ctx.SaveChanges();
                
            }

            // Returns 0 on success; the new row's ID is not sent back.
            return Ok(0);
        }
    }
}
