/*
 * Starts a local account server once per test class and points MojangConstants.authServer at it.
 * The tests then drive sign-in, refresh and refusals through Authenticator and User. The fixture's
 * Dispose kills the server process.
 */
using System;
using System.Diagnostics;
using System.IO;
using RenroLor.minecraft;
using RenroLor.minecraft.users;
using RenroLor.tools.security;
using Xunit;

namespace RenroLor.Tests
{
    /// <summary>
    /// Starts the account-server stand-in (stubs/authserver) with a user who has a game profile and one who has none.
    /// </summary>
    public sealed class AuthServerFixture : IDisposable
    {
        private readonly Process server;

        public AuthServerFixture()
        {
            int port = TestEnvironment.FreePort();
            // Accounts are passed as user:password[:profile], so alice gets the profile Alice and
            // bob has none.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "authserver.dll") + " " + port + " alice:secret:Alice bob:pw")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            server = Process.Start(start);
            // Reading the first output line waits for the "listening" message, so no test sends a
            // request before the server accepts connections.
            server.StandardOutput.ReadLine();
            // Later Authenticator calls go to this server, because post appends endpoint names to
            // this static value.
            MojangConstants.authServer = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }
    }

    public class AccountTests : IClassFixture<AuthServerFixture>
    {
        public AccountTests(AuthServerFixture server)
        {
        }

        [Fact]
        public void SignInGivesAUserWhoseTokenRefreshes()
        {
            AuthResponse response = Authenticator.authenticate("alice", "secret", "client");
            Assert.Null(response.error);
            Assert.Null(response.getError());
            User user = new User("alice", response);
            Assert.Equal("Alice", user.DisplayName);
            Assert.Equal(response.SelectedProfile.Id, user.Profile.Id);
            // The server derives the profile id as 32 lowercase hex digits of an MD5 hash of the
            // profile name.
            Assert.Equal(32, user.Profile.Id.Length);
            Assert.Equal(response.AccessToken, user.AccessToken);

            string first = user.AccessToken;
            user.Update(Authenticator.refresh(user.AccessToken, user.ClientToken));
            Assert.NotEqual(first, user.AccessToken);
            Assert.Equal(response.SelectedProfile.Id, user.Profile.Id);
            // A refresh removes the old token on the server, so using it a second time is refused
            // and error is set.
            Assert.NotNull(Authenticator.refresh(first, user.ClientToken).error);
        }

        [Fact]
        public void RefusedSignInsCarryTheReason()
        {
            AuthResponse wrong = Authenticator.authenticate("alice", "guess", "client");
            Assert.NotNull(wrong.error);
            Assert.Equal("Invalid credentials. Invalid username or password.", wrong.errorMessage);

            AuthResponse noProfile = Authenticator.authenticate("bob", "pw", "client");
            Assert.Null(noProfile.error);
            // bob's sign-in succeeds but returns no selected profile, and getError is expected to
            // report that.
            Assert.Equal("No Minecraft License", noProfile.getError());
        }
    }
}
