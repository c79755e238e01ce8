/*
 * A run as it is sent to and read from the server's /player/runs endpoint, serialized field by
 * field with JsonUtility. It is built from a RunSummaryModel for upload with Save, and turned back
 * into a model for display with Find followed by ToRunSummaryModel. The BigInteger coin count
 * travels as a decimal string. Both requests read the session token inside their CreateRequest, so
 * a retry after a session refresh sends the new token.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace PRISAREN.API
{
    [Serializable]
    public class RunResource : Resource
    {
        public int runSeed;
        public string targetPlayerId;
        /// <summary>
        /// Holds a BigInteger as a decimal string. It is "0" when the model had none, and an empty
        /// or null value reads back as zero.
        /// </summary>
        public string coinsCollected;
        public int crateCount;
        public bool isCheating;
        public bool isAdmittedCheating;
        public long startDate;
        public float calloriesBurned;
        public float distanceRun;
        public int duration;
        public float averageSpeed;
        public float maxSpeed;
        public List<Point> castlesClaimed;
        public List<Point> hexSurrounded;
        public List<RunHexModel> runHexPath;
        public List<RunPointModel> actualRun;

        public RunResource()
        {
        }

        public RunResource(RunSummaryModel run)
        {
            runSeed = run.runSeed;
            targetPlayerId = run.targetPlayerId;
            coinsCollected = run.coinsCollected != null ? run.coinsCollected.ToNumberString() : "0";
            crateCount = run.crateCount;
            isCheating = run.isCheating;
            isAdmittedCheating = run.isAdmittedCheating;
            startDate = run.startDate;
            calloriesBurned = run.calloriesBurned;
            distanceRun = run.distanceRun;
            duration = run.duration;
            averageSpeed = run.averageSpeed;
            maxSpeed = run.maxSpeed;
            // These lists are assigned by reference and are shared with the model, not copied.
            castlesClaimed = run.castlesClaimed;
            hexSurrounded = run.hexSurrounded;
            runHexPath = run.runHexPath;
            actualRun = run.actualRun;
        }

        /// <summary>
        /// JsonUtility cannot parse a bare top-level array, so the server body must be an object
        /// with a runs field.
        /// </summary>
        [Serializable]
        class RunResourceCollection
        {
            public List<RunResource> runs;
        }

        public static void Find(MonoBehaviour context, Action<List<RunResource>> success, Action<APIError> failure = null)
        {
            var request = new CreateRequest(
                () => {
                    var request = GenerateGetRequest("/player/runs");
                    request.SetRequestHeader("Authorization", SessionResource.token);

                    return request;
                }
            );

            HandleRequest(request, context, null, failure, (request) => {
                // A body without runs leaves the list null, and the line below replaces it with an
                // empty list.
                var runs = JsonUtility.FromJson<RunResourceCollection>(request.downloadHandler.text).runs;
                success(runs ?? new List<RunResource>());
            });
        }

        public void Save(MonoBehaviour context, Action success = null, Action<APIError> failure = null)
        {
            // The body is serialized once, before the request is built, so a retry after a refresh
            // posts the same snapshot even if fields change in the meantime.
            String data = JsonUtility.ToJson(this);

            var request = new CreateRequest(
                () => {
                    var request = GeneratePostRequest("/player/runs", data);
                    // The token is read when the request is built, so a retry carries the
                    // refreshed token.
                    request.SetRequestHeader("Authorization", SessionResource.token);
                    return request;
                }
            );

            HandleRequest(request, context, success, failure);
        }

        public RunSummaryModel ToRunSummaryModel(bool useImperial)
        {
            // Null lists from the JSON become empty lists, so the model and SplitCalculator get
            // lists that are not null.
            var run = new RunSummaryModel
            {
                runSeed = runSeed,
                targetPlayerId = targetPlayerId,
                coinsCollected = new BigInteger(String.IsNullOrEmpty(coinsCollected) ? "0" : coinsCollected),
                castlesClaimed = castlesClaimed ?? new List<Point>(),
                crateCount = crateCount,
                isCheating = isCheating,
                isAdmittedCheating = isAdmittedCheating,
                hexSurrounded = hexSurrounded ?? new List<Point>(),
                runHexPath = runHexPath ?? new List<RunHexModel>(),
                actualRun = actualRun ?? new List<RunPointModel>(),
                empirialSplits = useImperial,
                startDate = startDate,
                calloriesBurned = calloriesBurned,
                distanceRun = distanceRun,
                duration = duration,
                averageSpeed = averageSpeed,
                maxSpeed = maxSpeed
            };
            // Splits are derived only after actualRun has been defaulted, using the unit system
            // chosen by useImperial.
            run.splits = SplitCalculator.Calculate(run.actualRun, useImperial);

            return run;
        }
    }
}
