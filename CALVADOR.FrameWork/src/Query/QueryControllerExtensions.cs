/*
 * Reads a request value by key through the controller's MVC value provider and converts it to T
 * with the current culture. Returns default(T) when the key is absent.
 */
using System.Linq.Expressions;
using System.Web.Mvc;
using System.Globalization;

namespace CALVADOR.FrameWork.Query
{
    /// <summary>
    /// 查询参数扩展方法
    /// </summary>
    public static class QueryControllerExtensions
    {

        public static T ValueOf<T>(this ControllerBase controller, string key)
        {
            ValueProviderResult val = controller.ValueProvider.GetValue(key);
            if (val != null)
            {
                return (T)val.ConvertTo(typeof(T), CultureInfo.CurrentCulture);
            }
            return default(T);
        }
    }
}
