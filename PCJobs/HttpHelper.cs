/*
 * Posts a file as a multipart form and returns the response body as text. Every non-null public
 * property of req is sent as a text field named after the property, and the file is read whole
 * into memory under the field "file".
 */
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace PCJobs
{
    /// <summary>
    /// 文件服务上传：multipart 表单，req 的公开属性为表单字段，文件字段名 "file"，token 放在 "token" 头
    /// </summary>
    public class HttpHelper
    {
        public static async Task<string> Uploadfile<T>(T req, string url, string filePath, string fileName, string headerToken) where T : class
        {
            using (var client = new HttpClient())
            using (var content = new MultipartFormDataContent())
            {
                foreach (var item in typeof(T).GetProperties())
                {
                    var value = item.GetValue(req);
                    if (value != null)
                        content.Add(new StringContent(value.ToString()), item.Name);
                }
                content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", fileName);
                if (!string.IsNullOrWhiteSpace(headerToken))
                    client.DefaultRequestHeaders.Add("token", headerToken);
                // PostAsync does not throw on an error status, so an error response body is
                // returned the same way as a success.
                var response = await client.PostAsync(url, content);
                return await response.Content.ReadAsStringAsync();
            }
        }
    }
}
