using System;
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;

namespace DalreRen.ExcelMigrate 
{
    public static class Client {
        private static readonly string[] Scopes = [ "User.Read", "Files.Read", "Files.ReadWrite", "Channel.ReadBasic.All"] ;
        private const string ClientId = "<client-id>";
        private const string TenantId = "<tenant-id>";
        public static GraphServiceClient Connect() {
            var options = new InteractiveBrowserCredentialOptions {
                TenantId = TenantId,
                ClientId = ClientId,
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud,
                RedirectUri = new Uri("http://localhost"),
            };

            var interactiveCredential = new InteractiveBrowserCredential(options);

            return new GraphServiceClient(interactiveCredential, Scopes);
        }
    }
}
