/*
 * Envelope that each WebHelper call deserializes into, with the payload of type T in data beside
 * code, msg and success.
 */
namespace BRARENEX.Framework.FileServerWebHelper.Model
{
    public class FileServerRessult<T>
    {

        public int code { get; set; }
        public string msg { get; set; }
        public T data { get; set; }
        public long timestamp { get; set; }
        public string traceId { get; set; }
        
        public bool success { get; set; }
    }
}
