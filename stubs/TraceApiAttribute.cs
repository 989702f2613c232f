// Stand-in for the maker's Web API logging library: logs each traced action (its arguments and resulting
// status) through the app's ILogger.
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Rensavio.Logging.WebApi.Standard
{
    public class TraceApiAttribute : ActionFilterAttribute
    {
        public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            string arguments = string.Join(", ", context.ActionArguments.Select(a => $"{a.Key}={JsonSerializer.Serialize(a.Value)}"));
            ActionExecutedContext executed = await next();
            int? status = (executed.Result as IStatusCodeActionResult)?.StatusCode;
            context.HttpContext.RequestServices.GetRequiredService<ILogger<TraceApiAttribute>>().LogInformation(
                "{Action}({Arguments}) answered {Status}", context.ActionDescriptor.DisplayName, arguments, status);
        }
    }
}
