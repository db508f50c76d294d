/*
 * Runs code that needs an MVC action context or an HttpContext. The FilterAction test supplies
 * request values through the controller's value provider. The IP tests build an HttpContext on a
 * worker request that supplies only the remote address and an optional X-Forwarded-For header, and
 * they call IpHelper while that context is current.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using CALVADOR.Example.Controllers;
using CALVADOR.FrameWork;
using CALVADOR.FrameWork.Query;
using Xunit;

namespace CALVADOR.Tests
{
    /// <summary>
    /// 在 MVC 请求中运行的部分：FilterActionAttribute 与 IpHelper
    /// </summary>
    [Collection("database")]
    public class WebTests
    {
        [Fact]
        public void FilterAction_fills_filterAction_from_the_request_and_leaves_other_actions_alone()
        {
            var controller = new MessageController();
            controller.ValueProvider = new NameValueCollectionValueProvider(new NameValueCollection
            {
                { "page", "3" }, { "rows", "20" }, { "sort", "CreateTime" }, { "order", "desc" }, { "filter", "Content~contains~hi~string|Id~greater~5~int" }
            }, CultureInfo.InvariantCulture);
            // Only the presence of the "filterAction" key matters: the attribute replaces its null
            // value with a GridAction.
            var grid = new ActionExecutingContext { Controller = controller, ActionParameters = new Dictionary<string, object> { { "filterAction", null } } };
            new FilterActionAttribute().OnActionExecuting(grid);

            var action = (GridAction)grid.ActionParameters["filterAction"];
            // page, rows, sort and order map to pageIndex, pageSize, orderName and orderType, with
            // page and rows converted to int.
            Assert.Equal(new object[] { 3, 20, "CreateTime", "desc" }, new object[] { action.pageIndex, action.pageSize, action.orderName, action.orderType });
            // The filter is parsed in the FilterFactory format, so "5" becomes int 5.
            Assert.Equal(new object[] { "hi", 5 }, new[] { action.filters[0].propertyValue, action.filters[1].propertyValue });

            var add = new ActionExecutingContext { Controller = controller, ActionParameters = new Dictionary<string, object> { { "content", "x" } } };
            new FilterActionAttribute().OnActionExecuting(add);
            // An action without a filterAction parameter gets no new entry.
            Assert.Equal(new[] { "content" }, add.ActionParameters.Keys);
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly string remote, forwarded;

            public Request(string remote, string forwarded)
                : base("/", AppDomain.CurrentDomain.BaseDirectory, "", "", TextWriter.Null)
            {
                this.remote = remote;
                this.forwarded = forwarded;
            }

            public override string GetRemoteAddress() { return remote; }

            public override string[][] GetUnknownRequestHeaders()
            {
                // Headers that HttpWorkerRequest does not know arrive as name/value pairs. With no
                // forwarded value, the request has no extra headers.
                return forwarded == null ? new string[0][] : new[] { new[] { "X-Forwarded-For", forwarded } };
            }
        }

        private static string IpOf(string remote, string forwarded)
        {
            HttpContext.Current = new HttpContext(new Request(remote, forwarded));
            try
            {
                return IpHelper.GetUserIp();
            }
            finally
            {
                // Cleared in finally so that a failing call does not leave the context set for
                // later tests.
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void GetUserIp_takes_REMOTE_ADDR_and_the_last_X_Forwarded_For_address_only_from_a_local_proxy()
        {
            // When the remote address is loopback, the forwarded address is used.
            Assert.Equal("203.0.113.7", IpOf("127.0.0.1", "203.0.113.7"));
            // From IPv6 loopback, the last address in the forwarded list is taken.
            Assert.Equal("10.0.0.1", IpOf("::1", "203.0.113.7, 10.0.0.1"));
            // When the remote address is not loopback, the header is ignored.
            Assert.Equal("198.51.100.20", IpOf("198.51.100.20", "203.0.113.7"));
            Assert.Equal("2001:db8::5", IpOf("2001:db8::5", null));
            // A remote address that is not a valid IP yields the fixed value the test expects.
            Assert.Equal("1.1.1.1", IpOf("1.2.3.4567", null));
        }
    }
}
