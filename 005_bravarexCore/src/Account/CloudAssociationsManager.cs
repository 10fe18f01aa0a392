/*
 * Keeps one CloudAssociationWatcher per locally associated device, keyed by product id, and
 * mirrors each change into the Redux AppState store. Association and owner disassociation go
 * through doDevice, which wraps the watcher call in in-progress and reset actions. A non-owner
 * disassociation runs a two-request REST exchange instead: the service returns a challenge, the
 * device's watcher answers it, and the answer is posted back as a locality proof. A device must
 * have been added through AddCloudAssociation before any of these calls can find its watcher.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using bravarex.Core.Account.Store;
using bravarex.Core.Account.Watchers;
using Newtonsoft.Json;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App.HttpClients;
using CyreTro.Os.JalleNex.DeviceAssociation;
using Redux;
using MvvmCross;

namespace bravarex.Core.Account
{
    public class CloudAssociationsManager : ICloudAssociationsManager
    {
        private readonly IDictionary<string, CloudAssociationWatcher> devices;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly ILog log;

        /// <summary>
        /// Its token is passed to both REST calls of the non-owner disassociation.
        /// </summary>
        private CancellationTokenSource tokenSource = new CancellationTokenSource();
        private bool useBetaLinnEndpoints;

        public CloudAssociationsManager(IHttpClientFactory httpClientFactory, ILog log, bool useBetaLinnEndpoints)
        {
            devices = new Dictionary<string, CloudAssociationWatcher>();
            this.httpClientFactory = httpClientFactory;
            this.log = log;
            this.useBetaLinnEndpoints = useBetaLinnEndpoints;
        }

        public void AddCloudAssociation(IAssociatedLocalDevice newAssociation)
        {
            Mvx.IoCProvider.Resolve<ILog>().With(nameof(CloudAssociationsManager), nameof(AddCloudAssociation)).Write("Adding device: {0}", newAssociation.ProductId);
             
            // Dictionary.Add throws ArgumentException on a ProductId that is already present, so
            // adding the same device twice fails before any store action is dispatched.
            devices.Add(newAssociation.ProductId, new CloudAssociationWatcher(newAssociation));

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            // Seeds the store entry with the association state's Value as it is at the moment of
            // adding.
            store.Dispatch(new CloudAssociationAdd(newAssociation.ProductId, newAssociation.ModelName, newAssociation.ProductImageUri, newAssociation.AssociationState.Value));
        }

        public Task AssociateDevice(string id)
        {
            return doDevice(id, watcher => watcher.AssociateDevice());
        }

        public Task DisassociateDevice(string id, bool requestFromDeviceOwner)
        {
            // The owner disassociates through the watcher directly; anyone else must supply a
            // locality proof through the challenge exchange below.
            if (requestFromDeviceOwner)
            {
                return doDevice(id, watcher => watcher.DisassociateDevice());
            }

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new CloudAssociationSetInProgress(id));

            // State is read once here, so both requests carry the access token as it stood when
            // disassociation began.
            var storeState = store.GetState();
            var endpoint = useBetaLinnEndpoints ? "https://beta-api.vendor.example/" : "https://api.vendor.example/";
            var restApi = new RestApi(endpoint, log, "CloudAssociation", httpClientFactory.CreateClient());
            return Task.Run(async () =>
            {
                // A fresh POST is built for each step because the body differs: first only the
                // session id, then the session id plus the proof.
                IRestRequest CreateRestRequest(object requestBodyJson = null)
                {
                    var req = RestRequest.Post()
                        .WithUrl("/associations/devices/{deviceCategory}/{serialNumber}/disassociate")
                        .AddUrlSegment("deviceCategory", "ds")
                        .AddUrlSegment("serialNumber", id)
                         .AddHeader("Authorization", $"Bearer {storeState.Account.LinnAccount.AccessToken}");
                    if (requestBodyJson != null)
                    {
                        req.AddToRequestBodyJson(requestBodyJson);
                    }

                    return req;
                }

                try
                {
                    var request = CreateRestRequest(new DisassociateRequestBody(id));
                    var initialResponse = await restApi.Execute<DisassociateInitialResponse>(request, tokenSource.Token, false);
                    var challenge = initialResponse.Data.LocalityChallenge;

                    // Throws "Device not found" when id has no watcher; the catch below turns that
                    // into an error state like any other failure.
                    var response = await GetChallengeResponseFromDevice(id, challenge);
                    request = CreateRestRequest(new DisassociateRequestBodyWithLocalityProof(id, response));
                    var finalResponse = await restApi.Execute(request, tokenSource.Token, true);

                    if (finalResponse.WasSuccess)
                    {
                        // Success clears the in-progress flag with no error; unlike doDevice, this
                        // path does not call Refresh.
                        store.Dispatch(new CloudAssociationResetInProgress(id, false));
                        return;
                    }

                    throw new HttpRequestException(finalResponse.ReasonPhrase);
                }
                catch (Exception e)
                {
                    // Failures are logged and recorded in the store but not rethrown, so the task
                    // returned to the caller completes normally.
                    store.Dispatch(new CloudAssociationResetInProgress(id, true));
                    log.Write("Error when disassociating device: " + e.Message);
                }
            });
        }

        public IRefreshCloudAssociations Refresh { get; set; }

        private async Task<string> GetChallengeResponseFromDevice(string deviceId, string challenge)
        {
            if (devices.TryGetValue(deviceId, out var watcher))
            {
               return await watcher.GetChallengeResponse(challenge);
            }

            throw new System.Exception("Device not found");
        }

        /// <summary>
        /// Returns without dispatching anything when id is unknown. Otherwise the finally block
        /// always resets the in-progress flag, passing errorOccured. Example: if AssociateDevice
        /// throws, the store gets SetInProgress(id) then ResetInProgress(id, true), and the
        /// awaiting caller still sees the exception.
        /// </summary>
        private async Task doDevice(string id, Func<CloudAssociationWatcher, Task> action) 
        {
            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            if (devices.TryGetValue(id, out var watcher))
            {
                store.Dispatch(new CloudAssociationSetInProgress(id));
                var errorOccured = false;
                try
                {
                    await action(watcher);
                    Refresh?.Refresh();
                }
                catch (Exception)
                {
                    errorOccured = true;
                    throw;
                }
                finally
                {
                    store.Dispatch(new CloudAssociationResetInProgress(id, errorOccured));
                }
            }
        }

        public void RemoveCloudAssociations(IAssociatedLocalDevice removedAssociation)
        {
            Mvx.IoCProvider.Resolve<ILog>().With(nameof(CloudAssociationsManager), nameof(RemoveCloudAssociations)).Write("Removing device: {0}", removedAssociation.ProductId);

            // Only a known device is removed and disposed, but the remove action below is
            // dispatched either way.
            if (devices.TryGetValue(removedAssociation.ProductId, out var watcher))
            {
                devices.Remove(removedAssociation.ProductId);
                watcher.Dispose();
            }

            var store = Mvx.IoCProvider.Resolve<IStore<AppState>>();
            store.Dispatch(new CloudAssociationRemove(removedAssociation.ProductId));
        }

        /// <summary>
        /// Body of the first disassociation POST; the device id is sent as the session id.
        /// </summary>
        private class DisassociateRequestBody
        {
            public DisassociateRequestBody(string sessionId)
            {
                SessionId = sessionId;
            }

            [JsonProperty("sessionId")]
            public string SessionId { get; set; }
        }

        private class DisassociateRequestBodyWithLocalityProof
        {
            public DisassociateRequestBodyWithLocalityProof(string sessionId, string localityProof)
            {
                SessionId = sessionId;
                LocalityProof = localityProof;
            }

            [JsonProperty("sessionId")]
            public string SessionId { get; set; }

            [JsonProperty("localityProof")]
            public string LocalityProof { get; set; }
        }

        /// <summary>
        /// Maps the "challenge" field of the first response, which is handed to the device's
        /// watcher to answer.
        /// </summary>
        private class DisassociateInitialResponse
        {
            [JsonProperty("challenge")]
            public string LocalityChallenge { get; set; }
        }
    }
}
