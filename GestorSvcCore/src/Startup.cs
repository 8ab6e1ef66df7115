/*
 * Configures the ASP.NET Core host that Servico starts. The constructor uses the "Default"
 * connection to load the first Empresa and its settings into AppInfo and to register reports, then
 * clears Conexao. ConfigureServices sets up Hangfire on MySQL, controllers, Swagger, the user
 * service and JWT bearer authentication keyed by "Secret". Configure adds the matching middleware.
 */
using GestorSvcCore.Services;
using Hangfire;
using Hangfire.MySql.Core;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using MySql.Data.MySqlClient;
using System;
using System.Linq;
using System.Text;
using Gestor;
using Gestor.Controllers.Sistema;

namespace GestorSvcCore
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

            // The connection is disposed when the constructor ends, so the finally block clears
            // Conexao even when loading throws.
            using (var conn = configuration.GetConnection())
            {
                try
                {
                    AppInfo.Log = Servico.Log;

                    Conexao.SetConexao(conn);

                    var controller = new SistemaController();

                    AppInfo.Empresa = controller.GetAll<Gestor.Models.Sistema.Empresa>().FirstOrDefault();

                    // Throwing here fails host building, and Servico.Inicializar logs the error.
                    if (AppInfo.Empresa == null)
                        throw new Exception("Nenhuma empresa cadastrada.");

                    // Carrega as configurações da empresa
                    AppInfo.GetConfig(AppInfo.Empresa.Id);

                    // Salva os relatórios que estão no .dll do Gestor para o banco de dados
                    controller.RegistrarRelatorios();
                }
                finally
                {
                    Conexao.SetConexao(null);
                }
            }
        }

        public IConfiguration Configuration { get; }

        public void ConfigureServices(IServiceCollection services)
        {
            // A missing "Secret" makes GetBytes throw; each ASCII byte of the secret becomes
            // symmetric signing key material.
            var chaveAuth = Encoding.ASCII.GetBytes(Configuration["Secret"]);

            services.AddHangfire(configuration => configuration
                .SetDataCompatibilityLevel(CompatibilityLevel.Version_170)
                .UseSimpleAssemblyNameTypeSerializer()
                .UseRecommendedSerializerSettings()
                .UseStorage(new MySqlStorage(Conexao.GetCurrentConnectionString()))
                .UseSerilogLogProvider()
            );

            services.AddHangfireServer();

            services.AddControllers();

            services.AddSwaggerGen(c => { c.SwaggerDoc("v1", new OpenApiInfo { Title = "GestorApi", Version = "v1" }); });

            services.AddTransient<IUsuarioService, UsuarioService>();

            services.AddAuthentication(x =>
            {
                x.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
                x.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
            }).AddJwtBearer(x =>
            {
                // Tokens are checked for signature and, by default, lifetime; issuer and audience
                // are not validated.
                x.RequireHttpsMetadata = false;
                x.SaveToken = true;
                x.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = new SymmetricSecurityKey(chaveAuth),
                    ValidateIssuer = false,
                    ValidateAudience = false
                };
            });
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseHangfireDashboard();  // Ativa o acesso pelo painel web 
            app.UseHangfireServer();

            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();

            app.UseSwagger();

            app.UseSwaggerUI(c => { c.SwaggerEndpoint("/swagger/v1/swagger.json", "GestorApi v1"); });

            // Authentication and authorization must stay between routing and endpoints so endpoint
            // metadata is seen.
            app.UseRouting();

            app.UseAuthentication();

            app.UseAuthorization();

            app.UseEndpoints(endpoints => { endpoints.MapControllers(); });
        }
    }
}
