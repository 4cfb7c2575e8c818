using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using MySqlConnector;

namespace TollXpertICDApiService.Tests
{
    /// <summary>
    /// Starts the real program through Program.CreateHostBuilder against the tollplaza database,
    /// with Drive in a temporary folder that holds the bank certificate the MFastagBank row names.
    /// Plays the payment switch: the messages it posts are signed with that certificate's key.
    /// </summary>
    public class ServiceFixture : WebApplicationFactory<Program>
    {
        public const string Db = "Server=127.0.0.1;Database=tollplaza;User ID=DB_USER_PLACEHOLDER;Password=DB_PASSWORD_PLACEHOLDER";
        public readonly string Drive = Path.Combine(Path.GetTempPath(), "tollplaza-" + Guid.NewGuid().ToString("N")) + "/";
        private readonly RSA BankKey = RSA.Create(2048);

        public ServiceFixture()
        {
            var request = new CertificateRequest("CN=bank", BankKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            Directory.CreateDirectory(Drive + "certs");
            File.WriteAllBytes(Drive + "certs/bank.cer", request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).Export(X509ContentType.Cert));
            Query("DELETE FROM MFastagBank; INSERT INTO MFastagBank VALUES ('certs/bank.cer', 'blacklist'); INSERT IGNORE INTO mlaneconfiguration VALUES (1, 1), (2, 3), (3, 2);");
        }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.ConfigureAppConfiguration(c => c.AddInMemoryCollection(new Dictionary<string, string> { { "Drive", Drive }, { "IsSignApply", "1" } }));
        }

        /// <summary>
        /// Enveloped signature over the whole message, white space included (rsa-sha256), appended
        /// to the root.
        /// </summary>
        public string Sign(string xml)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            SignedXml signedXml = new SignedXml(doc) { SigningKey = BankKey };
            Reference reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signedXml.AddReference(reference);
            signedXml.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            return doc.OuterXml;
        }

        public HttpResponseMessage Post(string route, string body)
        {
            return CreateClient().PostAsync(route, new StringContent(body)).Result;
        }

        /// <summary>
        /// Runs sql with values bound as @p0, @p1, ... and returns the first column of the first row.
        /// </summary>
        public static object Query(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(Db))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Query, repeated for up to ten seconds until it finds a value, for work done in the background.
        /// </summary>
        public static object WaitFor(string sql, params object[] values)
        {
            object value = null;
            for (int i = 0; i < 100 && (value == null || value == DBNull.Value); i++)
            {
                Thread.Sleep(100);
                value = Query(sql, values);
            }
            return value;
        }
    }
}
