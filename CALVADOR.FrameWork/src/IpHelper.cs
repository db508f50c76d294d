/*
 * Picks the client address for the current request, trusting the forwarded-for header only when
 * the direct peer is a loopback proxy.
 */
using System;
using System.Net;
using System.Web;

namespace CALVADOR.FrameWork
{
    /// <summary>
    /// IP 帮助类
    /// </summary>
    public static class IpHelper
    {
        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public static string GetUserIp()
        {
            string ip;
            string[] temp;

            IPAddress address;
            //只信任本机（回环地址）上的代理转来的 X-Forwarded-For，并取该代理追加在末尾的地址
            if (HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"] == null
                || !IPAddress.TryParse(HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"], out address)
                || !IPAddress.IsLoopback(address))
            {
                ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"].ToString();
            }
            else
            {
                temp = HttpContext.Current.Request.ServerVariables["HTTP_X_FORWARDED_FOR"].Split(',');
                // The last entry is the one the local proxy appended, and earlier entries are
                // ignored: for a header "a, b" the result is b, trimmed of spaces.
                ip = temp[temp.Length - 1].Trim();
            }
            //IPv4 与 IPv6 地址均可；若未匹配到IP，返回测试IP为：1.1.1.1
            if (!IPAddress.TryParse(ip, out address))
                return "1.1.1.1";

            return ip;
        }      
    }
}
