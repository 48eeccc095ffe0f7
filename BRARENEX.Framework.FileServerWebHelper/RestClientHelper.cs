/*
 * Wraps one RestSharp client bound to a host. Each method builds a RestRequest, adds a "token"
 * header when one is given, sends the request and returns the deserialized body. The ApiResult
 * methods read the reply into the FileServerRessult envelope, and the upload methods take the
 * whole target type from the caller.
 */
using BRARENEX.Framework.FileServerWebHelper.Model;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.IO;

namespace BRARENEX.Framework.FileServerWebHelper
{
    public class RestClientHelper
    {
        private readonly RestClient _client;
        public RestClientHelper(string host)
        {
            _client = new RestClient(host);
            // Set on the shared client, so every request sent through this helper runs in
            // RestSharp's throw-on-error mode.
            _client.ThrowOnAnyError = true;
        }

        public async Task<T> GetAsync<T>(string resource)
        {
            var request = new RestRequest(resource, DataFormat.Json);
            var result = await _client.GetAsync<T>(request, default(CancellationToken));
            return result;
        }
        public async Task<FileServerRessult<T>> GetApiResultAsync<T>(string resource)
        {
            var request = new RestRequest(resource, DataFormat.Json);
            var result = await _client.GetAsync<FileServerRessult<T>>(request, default(CancellationToken));
            return result;
        }
        public async Task<T> PostAsync<T>(string resource)
        {
            var request = new RestRequest(resource, DataFormat.Json);
            var result = await _client.PostAsync<T>(request, default(CancellationToken));
            return result;
        }
        /// <summary>
        /// JSON variant: reqparams is serialized whole as the body, so a list becomes a JSON array.
        /// A null, empty or whitespace token leaves the header off, which is how getToken calls it.
        /// </summary>
        public async Task<FileServerRessult<T>> PostApiResultAsync<T>(string resource, object reqparams, string headerToken = "")
        {

            var request = new RestRequest(resource);
            request.AddJsonBody(reqparams);
            if (!string.IsNullOrWhiteSpace(headerToken))
            {
                request.AddHeader("token", headerToken);
            }
            var result = await _client.PostAsync<FileServerRessult<T>>(request, default(CancellationToken));
            return result;

        }
        /// <summary>
        /// Form variant: parameters are set by name, so a repeated name keeps the later value. A
        /// List&lt;Parameter&gt; argument binds here, not to the object overload, because it is the
        /// closer match.
        /// </summary>
        public async Task<FileServerRessult<T>> PostApiResultAsync<T>(string resource, IEnumerable<Parameter> parameters, string headerToken = "")
        {

            var request = new RestRequest(resource, DataFormat.Json);
            request.AddOrUpdateParameters(parameters);
            if (!string.IsNullOrWhiteSpace(headerToken))
            {
                request.AddHeader("token", headerToken);
            }
            var result = await _client.PostAsync<FileServerRessult<T>>(request, default(CancellationToken));
            return result;

        }
        /// <summary>
        /// Synchronous. The file is created or emptied before the request goes out, so a failed
        /// download still leaves a file at savePath.
        /// </summary>
        public void DownloadData(string resource, string savePath)
        {
            // Create truncates an existing file, so no old bytes are left after a shorter download.
            using (var writer = File.Create(savePath))
            {
                var request = new RestRequest(resource);
                // Copies the response stream into the open file and disposes the stream when done.
                request.ResponseWriter = (responseStream) =>
                {
                    using (responseStream)
                    {
                        responseStream.CopyTo(writer);
                    }
                };
                var download = _client.DownloadData(request);
            }
        }
        public async Task<T> UploadFile<T>(string resource, string filePath, IEnumerable<Parameter> parameters, string headerToken = "",CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new RestRequest(resource, DataFormat.None);
            // The timeout is 500000 ms (500 s). A cancellable token sets it to -1, meaning no
            // limit, so only cancellation stops a long upload. The default token can't be
            // cancelled and keeps the 500 s.
            request.Timeout = 500000;
            if (cancellationToken.CanBeCanceled)
                request.Timeout = -1;
            // Skips null and empty lists alike; null comes from ClassToParameters when the request
            // object is null.
            if (parameters != null && parameters.Count() > 0)
            {

                request.AddOrUpdateParameters(parameters);
            }
            if (!string.IsNullOrWhiteSpace(headerToken))
            {
                request.AddHeader("token", headerToken);
            }
            // The file goes out as a multipart part named "file", read from filePath.
            request.AddFile("file", filePath);
            var result = await _client.PostAsync<T>(request, cancellationToken);

            return result;
        }

        public async Task<T> UploadFile<T>(string resource, string fileName, byte[] bytes, IEnumerable<Parameter> parameters, string headerToken = "", CancellationToken cancellationToken = default(CancellationToken))
        {
            var request = new RestRequest(resource, DataFormat.None);
            request.Timeout = 500000;
            if (cancellationToken.CanBeCanceled)
                request.Timeout = -1;
            if (parameters != null && parameters.Count() > 0)
            {

                request.AddOrUpdateParameters(parameters);
            }
            if (!string.IsNullOrWhiteSpace(headerToken))
            {
                request.AddHeader("token", headerToken);
            }
            // Same request as the path overload, but the bytes are sent from memory and fileName
            // names the part.
            request.AddFile("file", bytes, fileName);
            var result = await _client.PostAsync<T>(request, cancellationToken);

            return result;
        }
    }
}
