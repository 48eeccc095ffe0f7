/*
 * Wraps a RestSharp client bound to one host for JSON GET and POST calls, streamed downloads and
 * multipart file uploads. Each method builds a fresh RestRequest against the shared _client, so
 * calls share only the base URL and the error setting. The async methods return the deserialized
 * body, either as the caller's type or wrapped in ApiResult<T>.
 */
using PCJobs.Model;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PCJobs
{
    /// <summary>
    /// 内部Http请求类  Http工具API
    /// </summary>
   public class RestClientHelper
    {
        /// <summary>
        /// Created once per helper; every resource is resolved against the host given to the
        /// constructor.
        /// </summary>
        RestClient _client;

        public RestClientHelper(string host)
        {
            _client = new RestClient(host);
            // With this set, failed requests surface as exceptions rather than as a default or
            // null result, so callers must catch them.
            _client.ThrowOnAnyError = true;  
        }
        /// <summary>
        /// 原样返回结果
        /// </summary>
        public async Task<T> GetAsync<T>(string resource)
        {
            var request = new RestRequest(resource, DataFormat.Json);
            var result = await _client.GetAsync<T>(request);
            return result;
        }
        /// <summary>
        /// Api返回结果
        /// </summary>
        public  async Task<ApiResult<T>> GetApiResultAsync<T>(string resource)
        {
            var request = new RestRequest(resource, DataFormat.Json);
            // T types only the payload inside the ApiResult wrapper, not the whole response.
            var result = await _client.GetAsync<ApiResult<T>>(request);
            return result;
        }
        /// <summary>
        /// 原样返回结果
        /// </summary>
        public async Task<T> PostAsync<T>(string resource)
        {
            // No body or parameters are attached, so this posts an empty request to the resource.
            var request = new RestRequest(resource, DataFormat.Json);
            var result = await _client.PostAsync<T>(request);
            return result;
        }
        /// <summary>
        /// Api返回结果
        /// </summary>
        public async Task<ApiResult<T>> PostApiResultAsync<T>(string resource, object reqparams, string headerToken = "")
        {
            var request = new RestRequest(resource);
            // The object is serialized into a JSON request body.
            request.AddJsonBody(reqparams);
            var result = await _client.PostAsync<ApiResult<T>>(request);
            return result;
        }
        public async Task<ApiResult<T>> PostApiResultAsync<T>(string resource, IEnumerable<Parameter> parameters, string headerToken ="")
        {
            var request = new RestRequest(resource, DataFormat.Json);
            // Each given parameter is added to the request, replacing any earlier one of the same
            // name.
            request.AddOrUpdateParameters(parameters);
            var result = await _client.PostAsync<ApiResult<T>>(request);
            return result;
        }
        public void DownloadData(string resource,string savePath)
        {
            // Create truncates an existing file, so a shorter download leaves no old bytes at the end.
            using (var writer = File.Create(savePath))
            {
                var request = new RestRequest(resource);
                // The response body is streamed straight into the open file instead of being
                // buffered; the writer closes the response stream once copied, and the file closes
                // when DownloadData returns.
                request.ResponseWriter = (responseStream) =>
                {
                    using (responseStream)
                    {
                        responseStream.CopyTo(writer);
                    }
                };
                _client.DownloadData(request);
               
            }
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        public async Task<T> UploadFile<T>(string resource, string name, byte[] filebytes, IEnumerable<Parameter> parameters, string headerToken = "")
        {
            var request = new RestRequest(resource,DataFormat.None);
            // RestSharp timeouts are in milliseconds, so an upload may take up to 500 seconds.
            request.Timeout = 500000;
            // Null or empty parameter lists are skipped; the file part is always attached.
            if (parameters != null && parameters.Count() > 0)
            {
                request.AddOrUpdateParameters(parameters);
            }
            // The name serves as both form field and file name; example: "1001.gz" is sent as
            // field 1001.gz with file name 1001.gz and type application/x-gzip.
            request.AddFileBytes(name, filebytes, name, "application/x-gzip");
            var result = await _client.PostAsync<T>(request);
            return result;
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        public async Task<T> UploadFile<T>(string resource, string name, string path, IEnumerable<Parameter> parameters)
        {
            var request = new RestRequest(resource, DataFormat.None);
            request.Timeout = 500000;
            if (parameters != null && parameters.Count() > 0)
            {
                request.AddOrUpdateParameters(parameters);
            }
            // The whole file is read into memory before sending; a missing path throws before any
            // request is made.
            var bytes= File.ReadAllBytes(path);
            request.AddFileBytes(name, bytes, name, "application/x-gzip");
            var result = await _client.PostAsync<T>(request);
            return result;
        }
    }
}
