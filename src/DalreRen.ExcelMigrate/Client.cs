/*
 * Creates the Microsoft Graph client. It returns an unauthenticated client aimed at an overridden
 * base URL, or else one that signs the user in through a browser window.
 */
using System;
using Azure.Core;
using Azure.Identity;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;

namespace DalreRen.ExcelMigrate 
{
    public static class Client {
        private static readonly string[] Scopes = [ "User.Read", "Files.Read", "Files.ReadWrite", "Channel.ReadBasic.All"] ;
        private const string ClientId = "<client-id>";
        private const string TenantId = "<tenant-id>";
        // EXCELMIGRATE_GRAPH_URL points the client at a Graph stand-in, which asks for no sign-in.
        public static GraphServiceClient Connect() {
            var graphUrl = Environment.GetEnvironmentVariable("EXCELMIGRATE_GRAPH_URL");
            // An empty variable counts as unset, so the code falls through to browser sign-in.
            if (!string.IsNullOrEmpty(graphUrl)) {
                return new GraphServiceClient(new AnonymousAuthenticationProvider(), graphUrl);
            }
            var options = new InteractiveBrowserCredentialOptions {
                TenantId = TenantId,
                ClientId = ClientId,
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud,
                RedirectUri = new Uri("http://localhost"),
            };

            var interactiveCredential = new InteractiveBrowserCredential(options);

            // Tokens for the Scopes list are obtained through the browser credential, with
            // localhost as the redirect target.
            return new GraphServiceClient(interactiveCredential, Scopes);
        }
    }
}
