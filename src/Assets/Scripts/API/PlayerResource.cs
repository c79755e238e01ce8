/*
 * Represents the player account and the server calls on it. It covers signup, fetching the player
 * together with five child lists, saving the player and then those lists, username checks,
 * password reset, and a lookup by email with a caller-given Authorization value. Fetch and Save
 * both chain further requests through callbacks, and the final callback runs only after the
 * chained steps finish. Bodies are serialized by JsonUtility, apart from the password requests,
 * which build JSON strings by hand through JsonEscape.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class PlayerResource : Resource
    {
        public string email;
        public string username;
        public string password;
        public int gems;
        /// <summary>
        /// Science, coins and lifetimeCoins travel as strings and default to "0" in the
        /// constructor.
        /// </summary>
        public string science;
        public string coins;
        public string lifetimeCoins;
        public string era;
        public int globalCoinMultiplier;
        public int minorGameVersion;
        public int majorGameVersion;
        public int hearts;
        public long lastHeartAt;
        public long lastUpdatedAt;
        public bool useImperial;
        public string stravaAccessToken;
        public List<DistrictResource> districts;
        public List<UpgradeResource> upgrades;
        public List<PlayerHexResource> playerHexes;
        public List<TutorialFlagResource> tutorialFlags;
        public List<PremiumResource> premiums;

        /// <summary>
        /// The constructor always creates empty child lists, so a new player serializes with five
        /// empty arrays rather than missing lists.
        /// </summary>
        public PlayerResource(string email, string username, int gems = 0, string science = "0", string coins = "0", string lifetimeCoins = "0", string era = "", int globalCoinMultiplier = 1, int minorGameVersion = 0, int majorGameVersion = 0, int hearts = 0, long lastHeartAt = 0, long lastUpdatedAt = 0, bool useImperial = false)
        {
            this.email = email;
            this.username = username;
            this.gems = gems;
            this.science = science;
            this.coins = coins;
            this.lifetimeCoins = lifetimeCoins;
            this.era = era;
            this.globalCoinMultiplier = globalCoinMultiplier;
            this.minorGameVersion = minorGameVersion;
            this.majorGameVersion = majorGameVersion;
            this.hearts = hearts;
            this.lastHeartAt = lastHeartAt;
            this.useImperial = useImperial;
            this.lastUpdatedAt = lastUpdatedAt;
            districts = new List<DistrictResource>();
            upgrades = new List<UpgradeResource>();
            playerHexes = new List<PlayerHexResource>();
            tutorialFlags = new List<TutorialFlagResource>();
            premiums = new List<PremiumResource>();
        }

        public static void Signup(string email, string username, string password, MonoBehaviour context, Action success, Action<APIError> failure = null)
        {
            var player = new PlayerResource(email: email, username: username);
            // The password is set only here, and JsonUtility.ToJson in Create puts it in the
            // signup body along with every other public field.
            player.password = password;
            player.Create(context, success, failure);
        }

        /// <summary>
        /// The body of GET /player is expected to hold the player under a key named "player".
        /// </summary>
        [Serializable]
        private class PlayerResourceCollection
        {
            public PlayerResource player;
        }

        public static void Fetch(MonoBehaviour context, Action<PlayerResource> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GenerateGetRequest("/player");
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            // Each child list is fetched only after the one before it succeeds, in this order:
            // districts, player hexes, upgrades, tutorial flags, premiums. A failure at any step
            // stops the chain, passes the error to failure, and success never runs.
            HandleRequest(request, context, null, failure, (request) => {
                var player = JsonUtility.FromJson<PlayerResourceCollection>(request.downloadHandler.text).player;

                DistrictResource.Find(context, (districts) => {
                    player.districts = districts;

                    PlayerHexResource.Find(context, (playerHexes) => {
                        player.playerHexes = playerHexes;

                        UpgradeResource.Find(context, (upgrades) => {
                            player.upgrades = upgrades;

                            TutorialFlagResource.Find(context, (tutorialFlags) => {
                                player.tutorialFlags = tutorialFlags;

                                PremiumResource.Find(context, (premiums) => {
                                    player.premiums = premiums;

                                    success(player);
                                }, failure);
                            }, failure);
                        }, failure);
                    }, failure);
                }, failure);
            });
        }

        /// <summary>
        /// The meaning of the lookup is reversed here. A successful GET means the name exists, so
        /// failure gets "UsernameTaken". A 404 means it is free and calls success, and any other
        /// error is passed on. Success and failure are called without null checks.
        /// </summary>
        public void ValidateUsername(MonoBehaviour context, Action success, Action<APIError> failure)
        {
            var request = new CreateRequest(
                () => GenerateGetRequest("/player-username/" + WWW.EscapeURL(username))
            );

            HandleRequest(request, context, 
            (() => { 
                failure(new APIError { error = "UsernameTaken" });
            }),
            (APIError error) => {
                if (error.status == 404)
                {
                    success();
                }
                else
                {
                    failure(error);
                }
            });
        }

        public static void ValidateUsername(MonoBehaviour context, string usernameToValidate, Action success, Action<APIError> failure)
        {
            // Only the username is needed to build the lookup path, so email and username start
            // null and the username is set afterwards.
            var player = new PlayerResource(email: null, username: null);
            player.username = usernameToValidate;
            player.ValidateUsername(context, success, failure);
        }

        public static void SendForgotPasswordEmail(string email, MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GeneratePostRequest("/player/password/forgot", "{\"email\": \"" + JsonEscape(email) + "\"}")
            );

            HandleRequest(request, context, success, failure);
        }

        public static void ChangePassword(string email, string newPassword, string verificationCode, MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The verification code is sent under the key "confirmationCode".
            var request = new CreateRequest(
                () => GeneratePostRequest("/player/password/update", "{\"email\": \"" + JsonEscape(email) + "\", \"newPassword\": \"" + JsonEscape(newPassword) + "\", \"confirmationCode\": \"" + JsonEscape(verificationCode) + "\"}")
            );

            HandleRequest(request, context, success, failure);
        }

        /// <summary>
        /// The children are saved only after the PUT of the player succeeds. If that PUT fails,
        /// failure gets its error and no child request is sent.
        /// </summary>
        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => GenerateSaveRequest()
            );

            HandleRequest(request, context, () => { 
                SaveChildren(context, success, failure);
            }, failure);
        }

        /// <summary>
        /// This request carries the given password in the Authorization header in place of the
        /// session token. It parses the body directly as a PlayerResource, not through the "player"
        /// wrapper, so no child lists are fetched.
        /// </summary>
        public static void __FindWithoutLogin__(MonoBehaviour context, string email, string masterServerPassword, Action<PlayerResource> success, Action<APIError> failure)
        {
            var request = new CreateRequest(
                    () => {
                        var request = GenerateGetRequest("/admin/player?email=" + WWW.EscapeURL(email));
                        request.SetRequestHeader("Authorization", masterServerPassword);

                        return request;
                    }
                );

            HandleRequest(request, context, null, failure, (request) => {
                var player = JsonUtility.FromJson<PlayerResource>(request.downloadHandler.text);
                success(player);
            });
        }


        /// <summary>
        /// Signup serializes the whole object, including password and the empty child lists, and
        /// posts it to /players without an Authorization header.
        /// </summary>
        private void Create(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            String data = JsonUtility.ToJson(this);

            var request = new CreateRequest(
                    () => GeneratePostRequest("/players", data)
                );

            HandleRequest(request, context, success, failure);
        }

        // success or the first failure once every list sent has been answered
        private void SaveChildren(MonoBehaviour context, Action success, Action<APIError> failure)
        {
            // The count starts at 1 as a guard, so replies that arrive before every request is
            // issued cannot bring it to zero early. The last done() below removes the guard. With
            // all five lists present, the count reaches 6, and success or failure runs after the
            // guard and all five replies.
            var pending = 1;
            APIError error = null;
            Action done = () => {
                if (--pending > 0) return;
                if (error == null) { if (success != null) success(); }
                else if (failure != null) failure(error);
            };
            Action<APIError> failed = (err) => {
                // Only the first error is kept. Later failures just count down.
                if (error == null) error = err;
                done();
            };
            // A null list is skipped and adds nothing to the count. If all five are null, the
            // final done() reports success at once.
            if (districts != null)
            {
                pending++;
                DistrictResource.SaveAll(districts, context, done, failed);
            }
            if (upgrades != null)
            {
                pending++;
                UpgradeResource.SaveAll(upgrades, context, done, failed);
            }
            if (playerHexes != null)
            {
                pending++;
                PlayerHexResource.SaveAll(playerHexes, context, done, failed);
            }
            if (tutorialFlags != null)
            {
                pending++;
                TutorialFlagResource.SaveAll(tutorialFlags, context, done, failed);
            }
            if (premiums != null)
            {
                pending++;
                PremiumResource.SaveAll(premiums, context, done, failed);
            }
            done();
        }

        private UnityWebRequest GenerateSaveRequest()
        {
            // The player, including its child lists, is serialized when the request factory runs,
            // not when Save is called.
            String data = JsonUtility.ToJson(this);

            var request = GeneratePutRequest("/player", data);
            request.SetRequestHeader("Authorization", SessionResource.token);

            return request;
        }

        /// <summary>
        /// Backslashes are escaped before quotes. In the other order, the backslash added for each
        /// quote would be doubled again. For example, a"b\c becomes a\"b\\c. Null becomes an empty
        /// string, and no other characters are changed.
        /// </summary>
        private static string JsonEscape(string value)
        {
            if (value == null) return String.Empty;
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
