/*
 * Starts the API as a web host that can run as a Windows service, listening on every interface at
 * the port read from appsettings.json before the host is built.
 */
using System;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TollXpertICDApiService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            var configuration = new ConfigurationBuilder()
                 .SetBasePath(System.IO.Directory.GetCurrentDirectory())
                 .AddJsonFile("appsettings.json", optional: false)
                 .Build();
            Int32 appPort = configuration.GetValue<Int32>("ServerDb:AppPort");

            return Host.CreateDefaultBuilder(args).UseWindowsService().ConfigureWebHostDefaults(webBuilder =>
            {

                webBuilder.UseStartup<Startup>()
                       .UseUrls("http://*:" + appPort);
            });
        }

    }
}
