using Chat_Bot.Models;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true)
    .AddJsonOptions(options => options.JsonSerializerOptions.PropertyNamingPolicy = null);
builder.Services.AddAuthentication("Cookies").AddCookie("Cookies", options => options.LoginPath = "/Login/Index");

var app = builder.Build();

using (DataDBContext db = new DataDBContext())
{
    if (db.Database.EnsureCreated())
    {
        db.Database.ExecuteSqlRaw(File.ReadAllText(Path.Combine(app.Environment.ContentRootPath, "Database", "Seed.sql")));
    }
}

app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllerRoute(name: "default", pattern: "{controller=Home}/{action=Index}/{id?}");

app.Run();

public partial class Program { }
