using System;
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
            bool isErrorIP = false;

            if (HttpContext.Current.Request.ServerVariables["HTTP_X_ForWARDED_For"] == null)
            {
                ip = HttpContext.Current.Request.ServerVariables["REMOTE_ADDR"].ToString();
            }
            else
            {
                ip = HttpContext.Current.Request.ServerVariables["HTTP_X_ForWARDED_For"].ToString();
            }
            if (ip.Length > 15)
                isErrorIP = true;
            else
            {
                temp = ip.Split('.');
                if (temp.Length == 4)
                {
                    for (int i = 0; i < temp.Length; i++)
                    {
                        if (temp[i].Length > 3) isErrorIP = true;
                    }
                }
                else
                    isErrorIP = true;
            }

            //若未匹配到IP，返回测试IP为：1.1.1.1
            if (isErrorIP)
                return "1.1.1.1";

            return ip;
        }      
    }
}
