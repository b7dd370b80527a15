/*
 * Shared controller base, whose [ApiController] attribute applies to every derived controller.
 */
using Microsoft.AspNetCore.Mvc;

namespace AlveTra.API.Core.Controllers
{
    [ApiController]
    public class BaseController : ControllerBase
    {
        protected const string Serial = "YOUR_SERIAL_HERE";
    }
}
