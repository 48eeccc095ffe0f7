/*
 * Builds RabbitMQ queue names for a login by joining a fixed prefix, an action segment and the
 * login; for example, connect("u1") returns "queue.pcnet.connect.u1". Every method here uses that
 * same pattern, and the static prefix is the only state they share.
 */
namespace PCJobs.RabbitMq
{
    public class MqQueueName
    {

        /// <summary>
        /// Ends with a dot, so each method only adds its segment, another dot and the login.
        /// </summary>
        static string prestr = "queue.pcnet.";

        /// <summary>
        /// 上传下载Queue
        /// </summary>
        public static string connect(string login)
        {
            // A null login gives "queue.pcnet.connect.", because C# concatenation treats null as
            // an empty string.
            return prestr + "connect." + login;
        }
        public static string origin(string login)
        {
            return prestr + "origin." + login;
        }
        /// <summary>
        /// ZDU上传Queue
        /// </summary>
        public static string zduploading(string login)
        {
            return prestr + "zduploading."+login;
        }
        public static string zduploadvalid(string login)
        {
            return prestr + "zduploadvalid."+ login;
        }
        public static string zduploadsche(string login)
        {
            return prestr + "zduploadsche."+ login;
        }
        /// <summary>
        /// 楚修下载Queue
        /// </summary>
        public static string chuxiudownload(string login) 
        {
            return prestr + "chuxiudownload." + login;
        }

        /// <summary>
        /// 精修上传Queue
        /// </summary>
        public static string jingxiuupload(string login)
        {
            return prestr + "jingxiuupload." + login;
        }
        /// <summary>
        /// 精修下载Queue
        /// </summary>
        public static string jingxiudownload(string login)
        {
            return prestr + "jingxiudownload." + login;
        }
    }
}
