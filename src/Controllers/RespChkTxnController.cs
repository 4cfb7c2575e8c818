/*
 * Empty controller routed at api/RespChkTxn. It has no actions, so it handles no requests.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace TollXpertICDApiService.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class RespChkTxnController : ControllerBase
    {
    }
}
