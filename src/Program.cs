/*
 * Sets up MVC with Newtonsoft JSON and cookie login. On first start it creates and seeds the
 * database, then builds the routing and authentication pipeline.
 */
using Chat_Bot.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Serialization;

var builder = WebApplication.CreateBuilder(args);

// Non-nullable reference properties are not treated as required during model validation.
builder.Services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    // The code's own JSON library, with the names as the actions write them: Restart_Chat returns both "message" and "Message".
    .AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new DefaultContractResolver());
// The same scheme name is used for the default and the handler, and unauthenticated requests go to
// /Login/Index.
builder.Services.AddAuthentication("Cookies").AddCookie("Cookies", options => options.LoginPath = "/Login/Index");

var app = builder.Build();

using (DataDBContext db = new DataDBContext())
{
    // EnsureCreated returns true only when it has just created the database, so Seed.sql runs
    // once. An existing database is left untouched.
    if (db.Database.EnsureCreated())
    {
        db.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "Database", "Seed.sql")));
    }
}

app.UseStaticFiles();
app.UseRouting();
// Authentication sits between routing and authorization, so the user is known when authorization
// runs.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program { }
