/*
 * MVC action filter that, before an action runs, replaces the action parameter named by
 * filterParameterName with a GridAction built from request values: page, rows, sort, order, and a
 * filter string parsed by FilterFactory.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using System.Collections;

namespace CALVADOR.FrameWork.Query
{
    public class FilterActionAttribute : ActionFilterAttribute
    {
        public FilterActionAttribute()
        {
            // An action must declare a parameter with exactly this name for the filter to fill it.
            this.filterParameterName = "filterAction";         
        }

        private string parameterName;
        public string filterParameterName
        {
            get { return parameterName; }
            set { parameterName = value; }
        }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            //filterAction
            IDictionary<string, object> parameters = filterContext.ActionParameters;

            // ContainsKey checks the action's declared parameters, so actions without that
            // parameter pass through untouched, and any value bound to it is overwritten.
            if (parameters.ContainsKey(this.filterParameterName))
            {
                GridAction ga = new GridAction();
                ga.pageIndex = filterContext.Controller.ValueOf<int>("page");
                ga.pageSize = filterContext.Controller.ValueOf<int>("rows");
                ga.orderName = filterContext.Controller.ValueOf<string>("sort");
                ga.orderType = filterContext.Controller.ValueOf<string>("order");
                ga.filters = FilterFactory.Create(filterContext.Controller.ValueOf<string>("filter"));
                filterContext.ActionParameters[this.filterParameterName] = ga;
            }
            
            base.OnActionExecuting(filterContext);
        }
    }
}
