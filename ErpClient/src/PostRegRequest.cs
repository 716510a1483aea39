/*
 * Asks a registration server for the ERP connection settings of one place code. It sends an empty
 * POST to a fixed path with the code in the query string, then reads the reply as UTF-8. It
 * returns result.data when the reply text contains "success":true. Any other reply, and any
 * exception, yields an empty string, so callers must treat "" as failure.
 */
using System.IO;
using System.Net;
using System.Text;
using ErpCommon;
using Newtonsoft.Json;

namespace ErpClient
{
    public class PostRegRequest
    { 
        /// <summary>
        /// 通过Post请求注册服务器获取Erp连接服务url
        /// </summary>
        /// <param name="regUrl"></param>
        /// <param name="placeCode"></param>
        /// <returns></returns>
        public static string PostGetUrl(string regUrl,string placeCode)
        {
            // Holds the raw reply first and then the extracted value. It stays "" whenever
            // anything fails.
            string badd = "";
            try
            {
               
                string posturl = string.Format("{0}/reg_center/regPlaceManage.do", regUrl);


                LogWrite.WriteLine("PostUrl="+posturl);
                string method = string.Format("?method=getErpConfig&placeCode={0}", placeCode);
              
                posturl = posturl + method;
            
                LogWrite.WriteLine("请求绑定url=" + posturl);
                string strJson = "";
                CookieContainer cookies = new CookieContainer();
                // The body is empty, so ContentLength is 0. All parameters travel in the query
                // string.
                byte[] btData = Encoding.UTF8.GetBytes(strJson);

                HttpWebRequest request = WebRequest.Create(posturl) as HttpWebRequest;
                Encoding myEncoding = Encoding.GetEncoding("gb2312");
                request.Method = "POST";
                request.KeepAlive = false;
                request.AllowAutoRedirect = true;
                request.ContentType = "application/json";
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR  2.0.50727; .NET CLR 3.0.04506.648; .NET CLR 3.5.21022; .NET CLR  3.0.4506.2152; .NET CLR 3.5.30729)";
                request.CookieContainer = cookies;
                request.ContentLength = btData.Length;

                // The body stream must be written and closed before GetResponse sends the request.
                Stream newStream = request.GetRequestStream();
                newStream.Write(btData, 0, btData.Length);
                newStream.Close();

                HttpWebResponse myResponse = request.GetResponse() as HttpWebResponse;
                Stream stream = myResponse.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(stream, Encoding.UTF8);

                badd = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                // Success is found by a plain text search on the raw reply, not by parsing. The
                // reply is only deserialized once that text is present.
                if (badd.IndexOf("\"success\":true") > 0)
                {
                    RequestRegJson requestJson = (RequestRegJson)JsonConvert.DeserializeObject(badd, typeof(RequestRegJson));

                    // If the reply has no result object, this line throws, and the catch below
                    // turns that into "".
                    badd = requestJson.result.data;
                }
                else
                {
                    badd = "";
                }
            }
            catch (System.Exception ex)
            {
                // This covers network errors, error statuses raised by GetResponse, and JSON
                // failures. All of them are logged and return "".
                badd = "";
                LogWrite.WriteErrorLine(ex.Source, " PostGetUrl " + ex.Message);
            }

            return badd;
        }
    }
}
