/*
 * Builds the query string for the cloud menu request, sends it through HttpHelper and returns the
 * raw response text. A static API base URL set here is copied into HttpHelper's shared base before
 * each call.
 */
using System;
using System.Collections.Generic;

namespace DalvaRia
{
    public class CloudMethod
    {
        public static string strApiUrl;
        /// <summary>
        /// 取得应用菜单
        /// 接口类型：HTTP GET
        /// 方法名称：GetAppMenu
        /// 参数：
        /// {
        ///    AppCode:字符型，应用编码
        /// }
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string GetAppMenu(Dictionary<string, string> dic)
        {
            if (dic == null)
            {
                dic = new Dictionary<string, string>();
            }
            // An action key supplied by the caller wins; otherwise GetAppMenu is added, which also
            // changes the caller's own dictionary.
            if (!dic.ContainsKey("action"))
            {
                dic.Add("action", "GetAppMenu");
            }
            string strParam = GetGetParam(dic);
            if (!string.IsNullOrEmpty(strApiUrl))
            {
                HttpHelper.strApiUrl = strApiUrl;
            }
            // An empty method name sends the request to the base URL itself, with the parameters
            // after a question mark.
            using (var sr = HttpHelper.HttpGet("", strParam))
            {
                return sr.ReadToEnd();
            }
        }

        #region 辅助方法
        /// <summary>
        /// Produces a JSON-style object by plain concatenation, with keys and values placed
        /// verbatim between quotes; a null or empty dictionary yields an empty string.
        /// </summary>
        static string GetPostParam(Dictionary<string, string> dic)
        {
            string strParam = "";
            if (dic != null)
            {
                foreach (var d in dic)
                {
                    strParam += "\"" + d.Key + "\":\"" + d.Value + "\","; //{"action":"GetAppMenu","AppCode":"测试.xxx.菜单"} 拼接传入格式
                }
            }
            if (strParam != "")
            {
                strParam = "{" + strParam.Trim(',') + "}";
            }
            return strParam;
        }
        /// <summary>
        /// Joins pairs as key=value separated by '&amp;', e.g. AppCode=x and action=GetAppMenu give
        /// "AppCode=x&amp;action=GetAppMenu"; a null or empty dictionary yields an empty string.
        /// </summary>
        static string GetGetParam(Dictionary<string, string> dic)
        {
            string strParam = "";
            if (dic != null)
            {
                foreach (var d in dic)
                {
                    strParam += d.Key + "=" + d.Value + "&";
                }
            }
            if (strParam != "")
            {
                strParam = strParam.Trim('&');
            }
            return strParam;
        }
        #endregion
    }
}
