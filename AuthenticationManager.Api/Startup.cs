/*
 * Sets up the API's services: controllers that need an authenticated user by default, versioned
 * endpoints, AutoMapper maps from request models to business objects, a scoped user service and
 * repository, JWT bearer validation and Swagger examples. Invalid model state is not rejected
 * automatically, so actions must check ModelState themselves. Configure then orders the request
 * pipeline.
 */
using System.Text;
using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessService.Implementation;
using Authentication.BusinessService.Interface;
using Authentication.DataRepository.Implementation;
using Authentication.DataRepository.Interface;
using AuthenticationManager.Api.Extensions;
using AuthenticationManager.Api.Model;
using AuthenticationManager.Api.Model.Examples;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using Swashbuckle.AspNetCore.Filters;

namespace AuthenticationManager.Api
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // Every action needs a bearer token unless it is marked [AllowAnonymous].
            services.AddControllers(options => options.Filters.Add(new AuthorizeFilter()))
                .AddNewtonsoftJson()
                .ConfigureApiBehaviorOptions(options => options.SuppressModelStateInvalidFilter = true);
            // Requests that name no version are served as version 1.0.
            services.AddApiVersioning(options =>
            {
                options.DefaultApiVersion = new ApiVersion(1, 0);
                options.AssumeDefaultVersionWhenUnspecified = true;
            });
            services.AddVersionedApiExplorer(options =>
            {
                // Group names become "v" plus the version, so 1.0 gives "v1".
                options.GroupNameFormat = "'v'VVV";
                options.SubstituteApiVersionInUrl = true;
            });
            // AutoMapper matches properties by name when mapping each request model onto its
            // business object.
            services.AddAutoMapper(config =>
            {
                config.CreateMap<LoginRequest, User>();
                config.CreateMap<UserPasswordChangeRequest, User>();
                config.CreateMap<UserPostV2, User>();
                config.CreateMap<UserPutDto, User>();
                config.CreateMap<CompanyRequest, CompanyContact>();
                config.CreateMap<CompanySwitcherRequest, CompanySwitcher>();
            });
            services.AddScoped<IUserService, UserService>();
            // Each scope gets a UserRepository bound from the "UserRepository" configuration
            // section; if that section is missing, Get returns null.
            services.AddScoped<IUserRepository>(_ => Configuration.GetSection("UserRepository").Get<UserRepository>());

            IConfigurationSection jwt = Configuration.GetSection("Jwt");
            // Tokens must carry the configured issuer and audience and be signed with the UTF-8
            // bytes of Jwt:Key. If Key is missing, GetBytes throws when the options are built.
            services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(options =>
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidIssuer = jwt["Issuer"],
                    ValidAudience = jwt["Audience"],
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt["Key"]))
                });

            // Registers every example provider in the assembly that holds LoginDtoExample,
            // including UserPutDtoExample.
            services.AddSwaggerExamplesFromAssemblyOf<LoginDtoExample>();
            services.RegisterSwagger();
        }

        public void Configure(IApplicationBuilder app, IHostingEnvironment env, IApiVersionDescriptionProvider provider)
        {
            app.EnableSwagger(env, provider);
            app.UseRouting();
            // Authentication has to run before authorization, so the token's user is known when
            // the global AuthorizeFilter is checked.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
