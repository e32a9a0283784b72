/*
 * Cookie sign-in for the app. Login looks up the lowercased username, checks the password with
 * ASP.NET Core Identity's PasswordHasher, records the connection time, and issues a "Cookies"
 * principal whose name claim is the username, then redirects to Home. Every failure redirects back
 * to Index with a message route value. Logout clears the cookie and returns to the login page.
 */
using Chat_Bot.Models;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;

namespace Chat_Bot.Controllers
{
    public class LoginController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }
        public async Task<IActionResult> Login(string username, string password)
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                // Lowercased before the lookup, so a stored username only matches if it is saved
                // in lowercase.
                username = username.ToLower();
                try
                {
                    using DataDBContext db = new DataDBContext();
                    var AD_User = db.T_Users.Where(u => u.Username == username).FirstOrDefault();
                    if (AD_User == null)
                    {
                        return RedirectToAction("Index", new { message = "Usuario sin acceso" });
                    }
                    // Only Failed is rejected, so SuccessRehashNeeded is accepted as a valid
                    // login. A null stored hash is refused before verification runs.
                    if (AD_User.Password == null || new PasswordHasher<T_Users>().VerifyHashedPassword(AD_User, AD_User.Password, password) == PasswordVerificationResult.Failed)
                    {
                        return RedirectToAction("Index", new { message = "User not found or password incorrect!" });
                    }

                    // Stamped and saved only after the password checks pass, and before the cookie
                    // is issued.
                    AD_User.Last_Connection = DateTime.Now;
                    db.SaveChanges();

                    await this.HttpContext.SignInAsync("Cookies", new ClaimsPrincipal(new ClaimsIdentity(new[]
                    {
                    new Claim(ClaimTypes.Name, username)
                    },
                    "Cookies")));
                    return RedirectToAction("Index", "Home");
                }
                catch (Exception ex)
                {
                    // The exception's own message text is passed back to the login page.
                    return RedirectToAction("Index", new { message = ex.Message });
                }
            }
            else
            {
                return RedirectToAction("Index", new { message = "User/Password field must not be empty!" });
            }
        }
        public async Task<IActionResult> Logout()
        {
            // Called with no scheme, so it signs out of the default sign-out scheme.
            await this.HttpContext.SignOutAsync();
            return RedirectToAction("Index", "Login");
        }
    }
}
