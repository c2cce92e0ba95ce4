/*
 * Queries the cloud API for this app's update package and parses the reply as JSON; a null reader
 * from HttpGet gives null.
 */
using System.Json;

namespace DalvaRia.Droid
{
    public partial class AutoUpdate
    {
        /// <summary>
        /// 获取服务器上的更新包信息(version, url), 无应答时返回 null
        /// </summary>
        /// <returns></returns>
        public JsonValue GetApk()
        {
            HttpHelper.strApiUrl = App.cloudPath;
            // AppCode is the package name part after the second dot, e.g. a.b.c gives c.
            using (var sr = HttpHelper.HttpGet("", "action=GetApk&AppCode=" + _context.PackageName.Split('.')[2]))
            {
                return sr == null ? null : JsonValue.Parse(sr.ReadToEnd());
            }
        }
    }
}
