using Microsoft.AspNetCore.Mvc;

namespace WebNExTHMI.Controllers
{
    /// <summary>The start page (the HMI's page, which opens the hub) and the error page.</summary>
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            ViewData["Title"] = PlatformComponents.PlatformComponents.GetProjectTitle();
            return View();
        }

        public IActionResult Error()
        {
            return Content("An error occurred while processing the request.");
        }
    }
}
