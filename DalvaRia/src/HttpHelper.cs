/*
 * Sends HTTP requests to a shared base URL held in a static field, which CloudMethod may overwrite
 * before calls. HttpPost writes a UTF-8 body and returns the response text, letting network errors
 * reach the caller. HttpGet returns an open reader over the response, or null when any exception
 * occurs. The caller must therefore dispose the reader and handle null.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
namespace DalvaRia
{
    public class HttpHelper
    {
        public static string strApiUrl = "http://api.example:15001/";
        //云API接口POST调用方式 
        public static string HttpPost(string strParamJson,string strMethod)
        {
            Encoding myEncoding = Encoding.UTF8;
            // The method name is appended straight to the base URL, so the base needs its trailing
            // slash.
            HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(strApiUrl + strMethod);
            httprequest.Accept = "text/html,application/xhtml+xml,*/*";
            httprequest.ContentType = "application/x-www-form-urlencoded";
            httprequest.Method = "POST";
            // Both timeouts are in milliseconds, so connecting and reading each stop after five
            // seconds.
            httprequest.Timeout = 5000;
            httprequest.ReadWriteTimeout = 5000;
            // An empty body still sets ContentLength to zero, so the POST is sent without opening
            // a request stream.
            if (!string.IsNullOrEmpty(strParamJson))
            {
                var buffer = myEncoding.GetBytes(strParamJson);
                httprequest.ContentLength = buffer.Length;
                using (Stream requestStream = httprequest.GetRequestStream())
                {
                    requestStream.Write(buffer, 0, buffer.Length);
                }
            }
            else
            {
                httprequest.ContentLength = 0;
            }

            using (StreamReader reader = new StreamReader(((HttpWebResponse)httprequest.GetResponse()).GetResponseStream(), myEncoding))
            {
                return reader.ReadToEnd();
            }
        }
        //云API接口Get调用方式，参数已拼接好 
        public static StreamReader HttpGet(string strMethod, string strUrlParam)
        {
            try
            {
                Encoding myEncoding = Encoding.UTF8;
                string strUrl = strApiUrl + strMethod;
                if (!string.IsNullOrEmpty(strUrlParam))
                {
                    strUrl += "?" + strUrlParam;
                }
                HttpWebRequest httprequest = (HttpWebRequest)WebRequest.Create(strUrl);
                httprequest.Accept = "text/html,application/xhtml+xml,*/*";
                httprequest.ContentType = "application/json";//如果要加token，请选择application/x-www-form-urlencoded
                // Bypasses any cache, so each request reaches the server.
                httprequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);//没有缓存
                httprequest.Method = "GET";
                httprequest.Timeout = 5000;//设置超时时间
                httprequest.ReadWriteTimeout = 5000;
                return new StreamReader(((HttpWebResponse)httprequest.GetResponse()).GetResponseStream(), myEncoding);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

    }
}
