/*
 * Accepts POST requests to api/ReqBank and always answers 202 Accepted without reading the body or
 * storing anything.
 */
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using TollXpertICDApiService.Helper;

namespace TollXpertICDApiService.Controllers
{
    [ApiController]
    public class ReqBankController : ControllerBase
    {
        [HttpPost]
        [Route("api/ReqBank")]
        public IActionResult ReqBank()
        {
            return Accepted();
        }
    }
}
