/*
 * Drives the game's API client (PlayerResource, SessionResource) against a StandInGameServer that
 * each test instance starts on a free loopback port and stops in Dispose. Requests finish
 * asynchronously on a MonoBehaviour host, so each helper sets a flag in its callbacks and RunUntil
 * pumps EngineLoop frames until the flag flips. The constructor points the static
 * Resource.BASE_URL at the server and logs out, and Dispose logs out again, so a session never
 * carries from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GameServer;
using PRISAREN.API;
using UnityEngine;
using Xunit;

// The game's API client against the stand-in game server on a loopback port.
[Collection("EngineLoop")]
public class ApiTests : IDisposable
{
    /// <summary>
    /// An empty component whose only job is to be the MonoBehaviour host argument every API call
    /// takes.
    /// </summary>
    public class RequestHost : MonoBehaviour { }

    readonly StandInGameServer server = new StandInGameServer();
    readonly RequestHost host;

    public ApiTests()
    {
        var port = Play.FreePort();

        server.Start("http://127.0.0.1:" + port + "/");
        // BASE_URL is static: every later API call in the process goes to this port until
        // something sets it again.
        Resource.BASE_URL = "http://127.0.0.1:" + port;
        // Clears any session an earlier test left in SessionResource's static state, so LoggedIn
        // starts false.
        SessionResource.Logout();
        host = new GameObject("api-test").AddComponent<RequestHost>();
    }

    public void Dispose()
    {
        // DestroyImmediate removes the host at once rather than at the end of a frame, so it is
        // gone before the next test's constructor builds a new one.
        UnityEngine.Object.DestroyImmediate(host.gameObject);
        SessionResource.Logout();
        server.Stop();
    }

    /// <summary>
    /// Pumps at most 1000 frames of 0.02 s with a 2 ms sleep each, giving the HTTP round trip real
    /// time, and stops as soon as done() is true; if it never is, the final assertion fails the
    /// test with a message instead of hanging. Example: an answer that lands after 30 frames leaves
    /// the loop at i = 30 and the assertion passes.
    /// </summary>
    static void RunUntil(Func<bool> done)
    {
        for (var i = 0; i < 1000 && !done(); i++)
        {
            EngineLoop.Frame(0.02f);
            Thread.Sleep(2);
        }
        Assert.True(done(), "the request did not finish");
    }

    /// <summary>
    /// Returns null when the success callback ran and the APIError when the failure callback ran;
    /// both set finished so RunUntil can stop.
    /// </summary>
    APIError Signup(string email, string username, string password)
    {
        var finished = false;
        APIError error = null;
        PlayerResource.Signup(email, username, password, host, () => finished = true, err => { error = err; finished = true; });
        RunUntil(() => finished);
        return error;
    }

    APIError Login(string email, string password)
    {
        var finished = false;
        APIError error = null;
        SessionResource.Login(email, password, host, () => finished = true, err => { error = err; finished = true; });
        RunUntil(() => finished);
        return error;
    }

    [Fact]
    public void SignupThenLogin()
    {
        Assert.Null(Signup("ann@example.com", "ann_runs", "longpassword"));
        // The account exists now, but the test expects no session until Login is called.
        Assert.False(SessionResource.LoggedIn);

        Assert.Null(Login("ann@example.com", "longpassword"));
        Assert.True(SessionResource.LoggedIn);
    }

    [Fact]
    public void SignupRefusesTakenNameAndShortPassword()
    {
        Assert.Null(Signup("ann@example.com", "ann_runs", "longpassword"));

        // The clash ignores letter case and email: Ann_Runs under another address is refused
        // against ann_runs.
        Assert.Equal(APIError.Type.AuthenticationUserAlreadyExists, Signup("other@example.com", "Ann_Runs", "longpassword").type);
        // The 5-character "short" is refused as a password, while the 12-character "longpassword"
        // passes everywhere else.
        Assert.Equal(APIError.Type.AuthenticationInvalidPassword, Signup("bob@example.com", "bob", "short").type);
    }

    [Fact]
    public void LoginWithWrongPasswordIsNotAuthorized()
    {
        Signup("ann@example.com", "ann_runs", "longpassword");

        var error = Login("ann@example.com", "wrongpassword");

        Assert.Equal(APIError.Type.AuthenticationNotAuthorized, error.type);
        // The error carries the HTTP status as well as its type.
        Assert.Equal(401, error.status);
        Assert.False(SessionResource.LoggedIn);
    }

    [Fact]
    public void LoginWithTheServerDownFailsWithoutASession()
    {
        // With the server stopped nothing answers on the port, so the client gets no HTTP response
        // at all.
        server.Stop();

        var error = Login("ann@example.com", "longpassword");

        Assert.Equal(0, error.status); // no answer at all
        // A missing answer is reported as ServerError with status 0, not as an authentication
        // error, and opens no session.
        Assert.Equal(APIError.Type.ServerError, error.type);
        Assert.False(SessionResource.LoggedIn);
    }

    [Fact]
    public void ValidateUsernameTellsTakenFromFree()
    {
        Signup("ann@example.com", "ann_runs", "longpassword");

        APIError taken = null;
        var free = false;
        // Both checks are in flight at once; each ends in exactly one callback that bumps
        // finished, so RunUntil waits for 2. A taken name comes back through the failure callback
        // as UsernameTaken, a free one through the success callback.
        var finished = 0;
        PlayerResource.ValidateUsername(host, "ann_runs", () => finished++, err => { taken = err; finished++; });
        PlayerResource.ValidateUsername(host, "nobody_yet", () => { free = true; finished++; }, err => finished++);
        RunUntil(() => finished == 2);

        Assert.Equal(APIError.Type.UsernameTaken, taken.type);
        Assert.True(free);
    }

    [Fact]
    public void CheckSignupRefusesBadUsernamesBeforeAskingTheServer()
    {
        // No frames are pumped before the assertion, so the test expects CheckSignup to report
        // these three names through results.Add straight away, without a server answer.
        var stateManager = new StateManager();
        var results = new List<SignUpError>();

        stateManager.CheckSignup("ann@example.com", "ab", results.Add);
        stateManager.CheckSignup("ann@example.com", "a_name_much_too_long", results.Add);
        stateManager.CheckSignup("ann@example.com", "ann runs!", results.Add);

        // "ab" (2 characters) and "a_name_much_too_long" (20) fail on length; "ann runs!" has 9
        // characters and fails on format instead, for its space and "!".
        Assert.Equal(new[] { SignUpError.INCORRECT_USERNAME_LENGTH, SignUpError.INCORRECT_USERNAME_LENGTH, SignUpError.INCORRECT_USERNAME_FORMAT }, results);
    }

    [Fact]
    public void SavedPlayerComesBackOnFetch()
    {
        Signup("ann@example.com", "ann_runs", "longpassword");
        Login("ann@example.com", "longpassword");

        // Coin amounts travel as strings ("1000", "10000") and are compared as strings after the
        // fetch, while gems is an int.
        var player = new PlayerResource("ann@example.com", "ann_runs", 7, "700", "1000", "10000", "stone", 2);
        player.districts.Add(new DistrictResource("0", 12, 100, true));
        player.upgrades.Add(new UpgradeResource("u1"));
        player.playerHexes.Add(new PlayerHexResource(3, -4, "1", "0", 5));
        player.tutorialFlags.Add(new TutorialFlagResource("2"));
        player.premiums.Add(new PremiumResource("multiplier"));
        var saved = false;
        // Save's callback is the only completion signal the test has; the list requests that
        // follow have no flag to wait on, hence the fixed frame count below.
        player.Save(host, () => saved = true);
        RunUntil(() => saved);
        // the lists are sent after the player: let them land
        for (var i = 0; i < 50; i++) { EngineLoop.Frame(0.02f); Thread.Sleep(2); }

        PlayerResource fetched = null;
        PlayerResource.Fetch(host, p => fetched = p);
        RunUntil(() => fetched != null);

        Assert.Equal(7, fetched.gems);
        Assert.Equal("1000", fetched.coins);
        Assert.Equal("10000", fetched.lifetimeCoins);
        Assert.Equal("stone", fetched.era);
        // Each list was saved with one entry, so Assert.Single also checks that nothing came back
        // twice.
        Assert.Equal(12, Assert.Single(fetched.districts).workers);
        Assert.Equal("u1", Assert.Single(fetched.upgrades).type);
        Assert.Equal(-4, Assert.Single(fetched.playerHexes).y);
        Assert.Equal("2", Assert.Single(fetched.tutorialFlags).type);
        Assert.Equal("multiplier", Assert.Single(fetched.premiums).type);
    }

    [Fact]
    public void SaveReportsAListTheServerRefused()
    {
        Signup("ann@example.com", "ann_runs", "longpassword");
        Login("ann@example.com", "longpassword");
        var player = new PlayerResource("ann@example.com", "ann_runs", 7);
        player.districts.Add(new DistrictResource("0", 12, 100, true));
        var results = new List<string>();

        // Logout runs before any frame is pumped, right after Save is issued.
        player.Save(host, () => results.Add("saved"), err => results.Add(err.type.ToString()));
        SessionResource.Logout(); // the session ends while the player is on its way: its lists go without one
        RunUntil(() => results.Count > 0);
        for (var i = 0; i < 50; i++) { EngineLoop.Frame(0.02f); Thread.Sleep(2); }

        // Exactly one result is expected: the refused list reports AuthenticationNotAuthorized
        // through the failure callback, and the success callback never runs.
        Assert.Equal(new[] { APIError.Type.AuthenticationNotAuthorized.ToString() }, results);
    }

    [Fact]
    public void ExpiredAccessTokenIsRefreshedAndTheRequestRetried()
    {
        Signup("ann@example.com", "ann_runs", "longpassword");
        // A zero lifetime makes the token issued at this login already expired; the hour restored
        // afterwards keeps the refreshed token valid.
        server.AccessTokenLifetime = TimeSpan.Zero;
        Login("ann@example.com", "longpassword");
        var expiredToken = SessionResource.token;
        server.AccessTokenLifetime = TimeSpan.FromHours(1);

        PlayerResource fetched = null;
        PlayerResource.Fetch(host, p => fetched = p);
        RunUntil(() => fetched != null);

        Assert.Equal("ann_runs", fetched.username);
        // Fetch succeeded and the stored token changed, so the request that met the expired token
        // was refreshed and sent again rather than failed.
        Assert.NotEqual(expiredToken, SessionResource.token);
    }

    [Fact]
    public void PlayerRoutesNeedASession()
    {
        APIError error = null;
        // No Login ran in this test, so the fetch goes out without a session.
        PlayerResource.Fetch(host, p => { }, err => error = err);
        RunUntil(() => error != null);

        Assert.Equal(APIError.Type.AuthenticationNotAuthorized, error.type);
    }
}
