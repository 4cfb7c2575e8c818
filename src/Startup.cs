using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using TollXpertICDApiService.Helper;
using System.Runtime.InteropServices;
using static TollXpertICDApiService.Helper.ConfigHelper;

namespace TollXpertICDApiService
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;

            Config.Configuration = Configuration;
            var serverDB = Config.Configuration.GetSection("ServerDb");
            Config.ServerDbType = (ConfigHelper.DbConnectionType)Convert.ToInt32(serverDB.GetSection("Type").Value);
            Config.ServerConString = serverDB.GetSection("Connection").Value;
            var drive = Config.Configuration.GetSection("Drive");
            Config.Drive = drive.Value;

            Config.BlkFileInDB = Convert.ToInt32(Config.Configuration.GetSection("BlkFileInDB").Value.Trim());
            Config.IsSignApply = Convert.ToInt32(Config.Configuration.GetSection("IsSignApply").Value.Trim());
            Config.Seperator = RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "/" : "\\";
            Config.IsLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
            Config.ServerConString = string.Format(Config.ServerConString, "DB_USER_PLACEHOLDER", "DB_PASSWORD_PLACEHOLDER");

            clsCommon.LogPath = Config.Drive + Config.Seperator + "TollXpert" + Config.Seperator + "Log" + Config.Seperator + "ICDApi2.5";

#if !DEBUG
            Helper.MySqlHelperDAL.CheckDbConnection();
#endif
            clsCommon.GetConfiguration();
            clsCommon.GetLaneConfiguration();

            Config.ExportLaneWise = Convert.ToInt32(Config.Configuration.GetSection("ExportLaneWise").Value.Trim());
        }
        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
