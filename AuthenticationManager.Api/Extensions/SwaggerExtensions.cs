/*
 * Sets up OpenAPI documentation for the versioned API. RegisterSwagger adds one Swagger document
 * per API version the version provider reports, along with XML comments, request examples and a
 * response-header filter. At run time, EnableSwagger serves the JSON and points the UI at each
 * version's document. IApiVersionDescriptionProvider must be registered, because the generator
 * setup resolves it with GetRequiredService, which throws otherwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.ApiExplorer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.PlatformAbstractions;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;

namespace AuthenticationManager.Api.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class SwaggerExtensions
    {
        public static void RegisterSwagger(this IServiceCollection services)
        {
            services.AddSwaggerGen(c =>
            {
                var provider = services.BuildServiceProvider().
                    GetRequiredService<IApiVersionDescriptionProvider>();

                // generate a swagger document for each discovered API version
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    c.SwaggerDoc(description.GroupName, CreateInfoForApiVersion(description));
                }
                // The XML file is expected beside the app binaries and is named after the assembly
                // that contains Startup. For example, an assembly named AuthenticationManager.Api
                // gives AuthenticationManager.Api.xml.
                c.IncludeXmlComments(SwaggerExtensions.XmlCommentsFilePath); 
                c.ExampleFilters();
                c.OperationFilter<AddResponseHeadersFilter>();
            });
        }

        private static string XmlCommentsFilePath
        {
            get
            {
                var basePath = PlatformServices.Default.Application.ApplicationBasePath;
                var fileName = typeof(Startup).GetTypeInfo().Assembly.GetName().Name + ".xml";
                return Path.Combine(basePath, fileName);
            }
        }

        private static OpenApiInfo CreateInfoForApiVersion(ApiVersionDescription description)
        {
            var info = new OpenApiInfo()
            {
                Title = $"AuthenticationManager.Api {description.ApiVersion}",
                Version = description.ApiVersion.ToString(),
            };

            // Description starts null, so the appended text becomes the whole description,
            // beginning with a space.
            if (description.IsDeprecated)
            {
                info.Description += " This API version has been deprecated.";
            }

            return info;
        }

        public static void EnableSwagger(this IApplicationBuilder app, IHostingEnvironment env, IApiVersionDescriptionProvider provider)
        {
            app.UseSwagger();

            app.UseSwaggerUI(c =>
            {
                foreach (var description in provider.ApiVersionDescriptions)
                {
                    // Outside the Local environment, the endpoint URL is prefixed with the name of
                    // the content root folder. For example, content root /srv/AuthApi gives
                    // /AuthApi/swagger/v1/swagger.json for group v1, while Local gives
                    // /swagger/v1/swagger.json.
                    if (env.IsEnvironment("Local"))
                        c.SwaggerEndpoint(
                            $"/swagger/{description.GroupName}/swagger.json",
                            description.GroupName.ToUpperInvariant());
                    else
                    {
                        var apiPart = new DirectoryInfo(env.ContentRootPath).Name;
                        c.SwaggerEndpoint(
                            $"/{apiPart}/swagger/{description.GroupName}/swagger.json",
                            description.GroupName.ToUpperInvariant());
                    }
                }
            });
        }
    }




}
