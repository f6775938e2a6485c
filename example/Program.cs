/*
 * Example host site: adds MVC, then the forms service with every setting taken from
 * appsettings.json, and runs.
 */
using Dalnonix.Cms.Forms.DependencyInjection;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers();
builder.Services.AddDalnonixFormsService(_ => { });

WebApplication app = builder.Build();
app.Run();
