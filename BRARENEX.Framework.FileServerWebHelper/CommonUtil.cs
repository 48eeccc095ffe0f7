/*
 * Flattens a request object into RestSharp form parameters, which WebHelper's uploads send beside
 * the file.
 */
using RestSharp;
using System.Collections.Generic;

namespace BRARENEX.Framework.FileServerWebHelper
{
    public class CommonUtil
    {
        /// <summary>
        /// 将类转成 requestParameters
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static List<Parameter> ClassToParameters<T>(T obj) where T : class
        {
            // Null input yields null, not an empty list, and UploadFile checks for that.
            if (obj == null) return null;
            List<Parameter> parameters = new List<Parameter>();
            var querys = obj.GetType().GetProperties();
            foreach (var item in querys)
            {

                // Adds one GetOrPost parameter per public property, named as the property, and
                // null values are added too.
                var parameter = new Parameter(item.Name, item.GetValue(obj), ParameterType.GetOrPost);
                parameters.Add(parameter);

            }
            return parameters;

        }
    }
}
